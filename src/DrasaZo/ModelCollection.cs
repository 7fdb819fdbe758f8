/*
 * Loads one model, texture and cloned toon shader per model type, and draws each object in the
 * collection with the model that matches its subType. Types are numbered 0 to typeCount - 1, and
 * their assets are found by path from textureName, with default assets used when a load throws.
 * Objects are drawn either by scanning the whole object array for each type, or from per-type
 * buckets that BuildSubTypeArrays refills when the object array size changes. The bucket-based
 * Draw renders each mesh part once per human player viewport. A per-type maximum model height
 * feeds the shader.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using GameStateManagement;

namespace DrasaZo
{
    public class ModelCollection : BaseCollection
    {
        /// <summary>
        /// One shader per type, so each keeps its own texture and settings between draws.
        /// </summary>
        protected ToonShader[] effects;
        protected Vector4 lightPosition;

        public Model[] models;
        /// <summary>
        /// Top of each type's model along Z. A nonzero value set before LoadContent is kept.
        /// </summary>
        protected float[] heights;
        public Texture2D[] textures;
        /// <summary>
        /// Index into each type's effect techniques, chosen per type at draw time.
        /// </summary>
        public int[] techniques;
        String modelPath;

        public int typeCount;

        /// <summary>
        /// Per-type buckets of objects used by Draw, each sized to maxObjects so that all objects
        /// can fit in one bucket. subTypeCounts holds how many entries in each bucket are valid.
        /// </summary>
        protected ModelObject[][] subTypes;
        protected int[] subTypeCounts;

        protected ModelObject[] objs;

        public ModelCollection(GraphicsDevice device, String textureName, int maxObjects, String effectName, int typeCount, CollectionManager colMan)
            : base(device, textureName, maxObjects, 1, 1, 1, effectName, colMan)
        {
            this.effects = new ToonShader[typeCount];

            this.models = new Model[typeCount];
            this.heights = new float[typeCount];
            this.textures = new Texture2D[typeCount];
            this.techniques = new int[typeCount];
            // With the backslash added, type i loads its model from textureName\i.
            modelPath = textureName + @"\";

            this.typeCount = typeCount;

            subTypeCounts = new int[typeCount];

            subTypes = new ModelObject[typeCount][];
            for (int i = 0; i < typeCount; i++)
            {
                subTypes[i] = new ModelObject[maxObjects];
            }

            objs = new ModelObject[maxObjects];
        }

        /// <summary>
        /// For type i this loads textureName\i as the model and textureName\iTex as the texture. If
        /// either load throws, the default model or texture is used instead.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);

            // Load Model.
            for (int i = 0; i < models.Length; ++i)
            {
                String name = modelPath + i.ToString();
                try
                {
                    models[i] = content.Load<Model>(name);
                }
                catch (Exception)
                {
                    models[i] = content.Load<Model>(@"Content\DefaultModel");
                }

                // Height is the highest bounding-sphere top (centre Z plus radius) across the
                // meshes; a mesh with centre Z 1 and radius 0.5 gives 1.5. Starting at 0.00001
                // keeps a computed height above zero.
                if (heights[i] == 0)
                {
                    float height = 0.00001f;
                    foreach (ModelMesh mesh in models[i].Meshes)
                    {
                        float vertPos = mesh.BoundingSphere.Center.Z + mesh.BoundingSphere.Radius;
                        if (vertPos > height)
                            height = vertPos;
                    }

                    heights[i] = height;
                }

                // Load Texture.
                name += "Tex";

                try
                {
                    textures[i] = content.Load<Texture2D>(name);
                }
                catch (Exception)
                {
                    textures[i] = content.Load<Texture2D>(@"Content\DefaultModelTex");
                }

                effects[i] = ScreenManager.colMan.Shaders.CloneToon();
                effects[i].Diffuse = textures[i];
            }
        }

        //"simply preallocate the entire bone matrix array when setting up the mesh data."
        public Matrix[] GetBones(int subType)
        {
            // Builds a new array with one identity matrix per bone on every call.
            Matrix[] bones = new Matrix[models[subType].Bones.Count];
            for (int i = 0; i < models[subType].Bones.Count; i++)
                bones[i] = Matrix.Identity;

            return bones;
        }

        public override void New(float x, float y, float z, bool fullReset)
        {
            // Relies on base.New having placed the new object at index count - 1, then copies that
            // type's model height into it.
            base.New(x, y, z, fullReset);
            
            ModelObject obj = objects[count - 1] as ModelObject;
            obj.height = heights[obj.subType];
        }

        public void DoVisibility()
        {
            // Only active objects update their IsVisible; inactive ones keep their last value.
            for (int i = 0; i < count; i++)
            {
                if (objects[i].active)
                {
                    ModelObject modelObj = objects[i] as ModelObject;
                    modelObj.DoVisibility();
                }
            }
        }
        public override void Reset()
        {
            base.Reset();

            // Marks each object up to count visible again after the base reset.
            for (int i = 0; i < count; i++)
            {
                ModelObject modelObj = objects[i] as ModelObject;
                modelObj.IsVisible = true;
            }
        }

        public override void Draw(Matrix viewProj)
        {
            // Draws with the single viewProj given, into whatever viewport the device already has.
            UnoptimisedDraw(viewProj);
        }

        public override void ObjectArraySizeChanged()
        {
            base.ObjectArraySizeChanged();

            // Rebuilding here keeps the per-type buckets in step with the current object array.
            BuildSubTypeArrays();
        }

        /// <summary>
        /// Rebuilds each bucket from scratch. Inactive objects are included only when
        /// ProcessInactive is set, so an object activated later is not drawn by Draw until this
        /// runs again.
        /// </summary>
        public virtual void BuildSubTypeArrays()
        {
            for (int i = 0; i < typeCount; i++)
            {
                subTypeCounts[i] = 0;

                for (int c = 0; c < count; c++)
                {
                    if (objects[c].subType == i && (ProcessInactive || objects[c].active))
                    {
                        subTypes[i][subTypeCounts[i]] = objects[c] as ModelObject;
                        subTypeCounts[i]++;
                    }
                }
            }
        }

        public virtual void DrawShadows()
        {
            for (int i = 0; i < count; ++i)
            {
                // A shadow is drawn only for an active object at or above the floor, standing over
                // the track, as IsOnTrack reports. The shadow is placed at Z=0 under the object.
                if (objects[i].active && objects[i].position.Z >= 0 && ScreenManager.colMan.backGround.IsOnTrack(objects[i].position))
                {
                    ModelObject obj = objects[i] as ModelObject;
                    // Uses only the object's X and Y. The shadow index argument is 0 for every
                    // object here.
                    ScreenManager.colMan.shadows.Add(Matrix.CreateTranslation(new Vector3(obj.x, obj.y, 0)), 0);
                }
            }
        }
        
        /// <summary>
        /// For each type, the shared shader settings are made once. Each visible bucketed object
        /// then sets its own saturation, mask and world matrix before its mesh parts are drawn.
        /// Each part is drawn once per pass for each in-party human player, switching viewport and
        /// viewProj per player. Two players with a two-pass technique therefore give four draw
        /// calls per part, each counted in BatchCount. The device is left with the last player's
        /// viewport.
        /// </summary>
        public virtual void Draw()
        {
            for (int t = 0; t < typeCount; t++)
            {
                // Skipping empty types avoids setting up a shader that would draw nothing.
                if (subTypeCounts[t] == 0)
                    continue;

                ToonShader shader = effects[t];
                shader.Effect.CurrentTechnique = shader.Effect.Techniques[techniques[t]];

                shader.MaxHeight = heights[t];

                shader.lightPos = ScreenManager.colMan.worldLightPosition;
                shader.AniVector = ScreenManager.colMan.aniVector;
                

                for (int i = 0; i < subTypeCounts[t]; i++)
                {
                    ModelObject p = subTypes[t][i];
                    // Only visibility is checked here; whether an object is active was settled
                    // when the buckets were built.
                    if (!p.IsVisible)
                        continue;

                    shader.Saturation = p.saturation;
                    
                    shader.MaskOutputColour = p.maskColour;
                    shader.IsMasked = p.isMasked;
                    shader.World = p.worldMatrix;

                    foreach (ModelMesh mesh in models[t].Meshes)
                    {
                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                        {
                            device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                            device.Indices = meshPart.IndexBuffer;

                            for (int player = 0; player < ScreenManager.colMan.players.InPartyHumanPlayers.Length; player++)
                            {
                                device.Viewport = ScreenManager.colMan.viewPorts[player];
                                shader.ViewProj = ScreenManager.colMan.viewProjs[player];

                                for (int j = 0; j < shader.Effect.CurrentTechnique.Passes.Count; j++)
                                {
                                    EffectPass pass = shader.Effect.CurrentTechnique.Passes[j];
                                    pass.Apply();

                                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                                    ScreenManager.colMan.BatchCount++;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scans the whole object array for each type and mesh, filtering by subType, by active or
        /// ProcessInactive, and by IsVisible, so no buckets are needed. Vertex and index buffers
        /// are rebound for every object and mesh part.
        /// </summary>
        private void UnoptimisedDraw(Matrix viewProj)
        {
            for (int t = 0; t < typeCount; t++)
            {
                ToonShader shader = effects[t];
                shader.Effect.CurrentTechnique = shader.Effect.Techniques[techniques[t]];

                shader.MaxHeight = heights[t];

                shader.lightPos = ScreenManager.colMan.worldLightPosition;
                shader.AniVector = ScreenManager.colMan.aniVector;
                
                shader.ViewProj = viewProj;

                foreach (ModelMesh mesh in models[t].Meshes)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (objects[i].subType == t && (ProcessInactive || objects[i].active) && objects[i].IsVisible)
                        {
                            ModelObject p = objects[i] as ModelObject;

                            shader.Saturation = p.saturation;
                            
                            shader.MaskOutputColour = p.maskColour;
                            shader.IsMasked = p.isMasked;
                            shader.World = p.worldMatrix;

                            foreach (ModelMeshPart meshPart in mesh.MeshParts)
                            {
                                device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                                device.Indices = meshPart.IndexBuffer;

                                for (int j = 0; j < effects[t].Effect.CurrentTechnique.Passes.Count; j++)
                                {
                                    EffectPass pass = effects[t].Effect.CurrentTechnique.Passes[j];
                                    pass.Apply();

                                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                                    ScreenManager.colMan.BatchCount++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one model of the given type with a world matrix, mask and saturation supplied by
        /// the caller. Like Draw, it renders once per human player viewport. The technique comes
        /// from techniques[subType].
        /// </summary>
        public void DrawModel(GraphicsDevice gDevice, Matrix world, int shaderTechnique, int subType, Vector4 maskColour, bool isMasked, float saturation)
        {
            ToonShader shader = effects[subType];
            shader.Effect.CurrentTechnique = shader.Effect.Techniques[techniques[subType]];

            shader.MaxHeight = heights[subType];

            shader.lightPos = ScreenManager.colMan.worldLightPosition;
            shader.AniVector = ScreenManager.colMan.aniVector;
            
            shader.Saturation = saturation;
            
            shader.MaskOutputColour = maskColour;
            shader.IsMasked = isMasked;
            shader.World = world;

            foreach (ModelMesh mesh in models[subType].Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                    device.Indices = meshPart.IndexBuffer;

                    for (int player = 0; player < ScreenManager.colMan.players.InPartyHumanPlayers.Length; player++)
                    {
                        device.Viewport = ScreenManager.colMan.viewPorts[player];
                        shader.ViewProj = ScreenManager.colMan.viewProjs[player];

                        for (int j = 0; j < effects[subType].Effect.CurrentTechnique.Passes.Count; j++)
                        {
                            EffectPass pass = effects[subType].Effect.CurrentTechnique.Passes[j];
                            pass.Apply();

                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                            ScreenManager.colMan.BatchCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the per-player overload, but draws once with the given viewProj into the
        /// current viewport.
        /// </summary>
        public void DrawModel(GraphicsDevice gDevice, Matrix viewProj, Matrix world, int shaderTechnique, int subType, Vector4 maskColour, bool isMasked, float saturation)
        {
            ToonShader shader = effects[subType];
            shader.Effect.CurrentTechnique = shader.Effect.Techniques[techniques[subType]];

            shader.MaxHeight = heights[subType];

            shader.lightPos = ScreenManager.colMan.worldLightPosition;
            shader.AniVector = ScreenManager.colMan.aniVector;
            
            shader.Saturation = saturation;
            

            shader.MaskOutputColour = maskColour;
            shader.IsMasked = isMasked;
            shader.World = world;
            shader.ViewProj = viewProj;

            foreach (ModelMesh mesh in models[subType].Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                    device.Indices = meshPart.IndexBuffer;

                    for (int j = 0; j < effects[subType].Effect.CurrentTechnique.Passes.Count; j++)
                    {
                        EffectPass pass = effects[subType].Effect.CurrentTechnique.Passes[j];
                        pass.Apply();

                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);

                        ScreenManager.colMan.BatchCount++;
                    }
                }
            }
        }
    }
}
