using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// This mouthful of a class handles drawing all 3D objects.
    /// 
    /// ! WARNING ! - objects and collections all share parts of the effect and world matrix system.  If a collection is already
    /// being drawn, do not use objects of a different collection type until the first collection has finished.
    /// </summary>
    public class InstancedModelCollection : BaseCollection
    {
        /// <summary>
        /// Every per-type array here is indexed by subType, 0..typeCount-1.
        /// </summary>
        protected IInstancedShader[] effects;
        protected ToonShader[] singleEffects;
        public Model[] models; //models are what hold all our actual level guff.
        protected Vector4 lightPosition;
        protected float[] heights;
        public Texture2D[] textures;
        public int[] techniques;

        private String modelPath;
        public int typeCount;
        /// <summary>
        /// Per-type instance data; only the first subTypeIndex[type] entries are filled and
        /// uploaded.
        /// </summary>
        protected VertexTypeInstancingData[][] matrixArray;
        protected int[] subTypeIndex;
        protected bool[] subTypeExcludeUpdate;
        private DynamicVertexBuffer[] instanceVertexBuffers;

        public bool hasPendingChanges = true;

        //For these items to be shared between different collections, we make it an intance of our shader (wraps up the effect)
        private Func<IInstancedShader> _getShader;

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="device">The device to use for rendering.</param>
        /// <param name="textureName">The name of the guff.</param>
        /// <param name="maxObjects">The maximumum amount of instances of this objectI may need to draw.</param>
        public InstancedModelCollection(GraphicsDevice device,string textureName,int maxObjects,Func<IInstancedShader> getShader, int typeCount, CollectionManager colMan)
            : base(device,textureName,maxObjects,1,1,1,"",colMan)
        {
            _getShader = getShader;
            this.models = new Model[typeCount];
            this.heights = new float[typeCount];
            this.textures = new Texture2D[typeCount];
            this.techniques = new int[typeCount];
            this.instanceVertexBuffers = new DynamicVertexBuffer[typeCount];
            modelPath = textureName + "\\";
            this.typeCount = typeCount;
            this.subTypeIndex = new int[this.typeCount];
            this.subTypeExcludeUpdate = new bool[this.typeCount];
            this.matrixArray = new VertexTypeInstancingData[this.typeCount][];
            // heights is allocated a second time here; it is filled later in LoadContent.
            this.heights = new float[this.typeCount];
            effects = new IInstancedShader[typeCount];
            singleEffects = new ToonShader[typeCount];
            for (int a = 0; a < this.typeCount; a++)
                matrixArray[a] = new VertexTypeInstancingData[maxObjects];
        }

        /// <summary>
        /// load the effect and texture.  You need to overload this for every object.
        /// </summary>
        /// <param name="content"></param>
        public override void LoadContent(ContentManager content)
        {
            if (textureName != "")
            {
                try
                {
                    texture = content.Load<Texture2D>(textureName + "\\Select");
                }
                catch (Exception)
                {

                }
            }

            for (int a = 0; a < models.Length; a++)
            {
                // Models are loaded from the content folder textureName + "\" followed by the
                // subtype number (0, 1, 2...). A missing model or texture falls back to the
                // default asset.
                String path = modelPath + a;
                try
                {
                    models[a] = content.Load<Model>(path);
                }
                catch (Exception)
                {
                    models[a] = content.Load<Model>("Content\\DefaultModel");
                }
                // Calculate the height of the model for use in the normal and specular map mapping technique
                if (heights[a] == 0)
                {
                    // Non-zero so it can never be 0, which is the value that triggers the
                    // calculation.
                    float modelHeight = 0.00001f;   // Deliberately non-zero
                    foreach (ModelMesh mesh in models[a].Meshes)
                    {
                        // Height is taken as the top of the mesh bounding sphere along Z.
                        float meshHeight = mesh.BoundingSphere.Center.Z + mesh.BoundingSphere.Radius;
                        if (meshHeight > modelHeight)
                            modelHeight = meshHeight;
                    }

                    heights[a] = modelHeight;
                }

                path += "Tex";
                try
                {
                    textures[a] = content.Load<Texture2D>(path);
                }
                catch (Exception)
                {
                    textures[a] = content.Load<Texture2D>("Content\\DefaultModelTex");
                }

                // Create a shader to use with the hardware instancing model
                effects[a] = _getShader();

                effects[a].Diffuse = textures[a];
                effects[a].MaxHeight = heights[a];

                singleEffects[a] = ScreenManager.colMan.Shaders.CloneToon();
                singleEffects[a].Diffuse = textures[a];
            }
        }
        /// <summary>
        /// create a new object
        /// </summary>
        public override void New(float x, float y, float z,bool fullReset)
        {
           // The base may add nothing when the pool is full, in which case count-1 points at an
           // existing object.
           base.New(x,y,z,fullReset);

            //get the last created object, cast it and set its height
            ModelObject ob = objects[count - 1] as ModelObject;
            ob.height = heights[ob.subType];
            hasPendingChanges = true;
        }

        public void DoVisibility()
        {
            for (int a=0;a<count;a++)
            {
                if (objects[a].active)
                {
                    ModelObject mob = objects[a] as ModelObject;
                    mob.DoVisibility();
                }
            }
        }

        /// <summary>
        /// kill all objects
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            for (int a = 0; a < count; a++)
            {
                ModelObject ob = objects[a] as ModelObject;
                ob.IsVisible = true;
            }

            Int32 k = 0;
            // In edit mode, when the effect has technique 6, every type switches to it. Otherwise
            // each type uses the technique stored in techniques[k].
            if (GameStateManagement.ScreenManager.colMan.InEditMode && effects[0].Effect.Techniques.Count>6)
            {
                foreach (IInstancedShader sh in effects)
                {
                    sh.Effect.CurrentTechnique = sh.Effect.Techniques[6];
                    k++;
                }
            }
            else
            {
                foreach (IInstancedShader sh in effects)
                {
                    sh.Effect.CurrentTechnique = sh.Effect.Techniques[techniques[k]];
                    k++;
                }
            }
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            if (hasPendingChanges)
            {
                hasPendingChanges = false;
                RebuildMatrixAndColourArrays();
            }
        }

        /// <summary>
        /// draw living objects into every player's viewport.
        /// </summary>
        public void Draw()
        {
            // Types with no visible instances are skipped. subTypeIndex is only refreshed by a
            // rebuild, so counts from the last rebuild are used.
            for (int k = 0; k < typeCount; k++)
            {
                if (subTypeIndex[k] == 0)
                    continue;
                IInstancedShader sh = effects[k];
                sh.AniVector = ScreenManager.colMan.aniVector;
                sh.lightPos = ScreenManager.colMan.worldLightPosition;
                sh.MaxHeight = heights[k];            

                //We need to draw this for each view port, to generate correct world lighting and shadow positions, and to hit the correct frame buffer.
                for (int a=0;a<ScreenManager.colMan.players.InPartyHumanPlayers.Length;a++)
                {
                    device.Viewport = ScreenManager.colMan.viewPorts[a];
                    sh.ViewProj = ScreenManager.colMan.viewProjs[a];
                    DrawModelHardwareInstancing(k);
                }
            }
        }

        public override void Draw(Matrix viewProj)
        {
            for (int k = 0; k < typeCount; k++)
            {
                if (subTypeIndex[k] == 0)
                    continue;
                IInstancedShader sh = effects[k];
                sh.AniVector = ScreenManager.colMan.aniVector;
                sh.lightPos = ScreenManager.colMan.worldLightPosition;
                sh.MaxHeight = heights[k];
                sh.ViewProj = viewProj;
                
                DrawModelHardwareInstancing(k);
            }
        }

        /// <summary>
        /// A shadow is added only for active objects at or above Z 0 where the background reports
        /// true for their position.
        /// </summary>
        public virtual void DrawShadows()
        {
            for (int a = 0; a < count; a++)
            {
                if (objects[a].active)
                {
                    if (objects[a].position.Z >= 0 && ScreenManager.colMan.backGround.IsOnTrack(objects[a].position))
                    {
                        ModelObject mob = objects[a] as ModelObject;
                        ScreenManager.colMan.shadows.Add(Matrix.CreateTranslation(new Vector3(mob.x, mob.y, 0)), 0);
                    }
                }
            }
        }
        // Batches the objects up by subtype and draws them all with a single draw call, 
        // submitting all the matrices for each object using hardware instancing.
        private void DrawModelHardwareInstancing(Int32 subType)
        {
            Model model = this.models[subType];
            VertexTypeInstancingData[] instances = this.matrixArray[subType];
            int instanceCount = this.subTypeIndex[subType];
            // Ensure we have a big enough dynamic vertex buffer to store the instance data
            if (this.instanceVertexBuffers[subType] == null || instanceCount > this.instanceVertexBuffers[subType].VertexCount)
            {
                if (this.instanceVertexBuffers[subType] != null)
                    this.instanceVertexBuffers[subType].Dispose();

                // An instanceCount of 0 never reaches this point, because Draw skips types with no
                // instances.
                this.instanceVertexBuffers[subType] = new DynamicVertexBuffer(device, VertexTypeInstancingData.VertexDeclaration, instanceCount, BufferUsage.WriteOnly);
            }

            // Set first vertex buffer to null.
            // (If we leave it set to whatever it happened to be last, the GraphicsDevice.SetVertexBuffers call later will fail.)
            device.SetVertexBuffer(null);
            // Upload our new instance data to the instance vertex buffer.
            this.instanceVertexBuffers[subType].SetData(instances, 0, instanceCount, SetDataOptions.Discard);

            // Draw each mesh of the model
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Tell the GPU to read from both the model vertex buffer plus our instance vertex buffer.
                    device.SetVertexBuffers(
                        new VertexBufferBinding(meshPart.VertexBuffer, meshPart.VertexOffset, 0),
                        new VertexBufferBinding(this.instanceVertexBuffers[subType], 0, 1) // hfreq
                    );
                    device.Indices = meshPart.IndexBuffer;

                    foreach (EffectPass pass in effects[subType].Effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawInstancedPrimitives(PrimitiveType.TriangleList,
                            0, 0,
                            meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount,
                            instanceCount);
                    }
                }
            }
        }

        public override void ObjectArraySizeChanged()
        {
            RebuildMatrixAndColourArrays();
        }

        /// <summary>
        /// Copies the transform and colour mask data of the objects on the track into an array which will later be used to submit vertex data to the GPU
        /// using hardware instancing.
        /// </summary>
        public virtual void RebuildMatrixAndColourArrays()
        {
            DoVisibility();

            // Visibility is refreshed first so the IsVisible test below is current.
            for (int a = 0; a < typeCount; a++)
                if (!subTypeExcludeUpdate[a])
                    this.subTypeIndex[a] = 0;
            
            for (int a = 0; a < count; a++)
            {
                ModelObject modelObj = objects[a] as ModelObject;
                //Only generate a matrix if the object is on screen (for the local player) and is marked as "active"
                if ((ProcessInactive || modelObj.active) && modelObj.IsVisible)
                {
                    this.matrixArray[modelObj.subType][this.subTypeIndex[modelObj.subType]].Transform = modelObj.worldMatrix;                    
                    this.matrixArray[modelObj.subType][this.subTypeIndex[modelObj.subType]].Colour = modelObj.maskColour;
                    this.matrixArray[modelObj.subType][this.subTypeIndex[modelObj.subType]].Saturation = modelObj.saturation;
                    subTypeIndex[modelObj.subType]++;                    
                }
            }
        }

        /// <summary>
        /// Rewrites only the transforms. It assumes the same objects are visible in the same order
        /// as at the last full rebuild, so colours stay aligned.
        /// </summary>
        public void UpdateMatrixArrays()
        {

            for (int a = 0; a < typeCount; a++)
                this.subTypeIndex[a] = 0;

            for (int a = 0; a < count; a++)
            {
                ModelObject modelObj = objects[a] as ModelObject;
                //Only generate a matrix if the object is on screen (for the local player) and is marked as "active"
                if ((ProcessInactive || modelObj.active) && modelObj.IsVisible)
                {
                    this.matrixArray[modelObj.subType][this.subTypeIndex[modelObj.subType]].Transform = modelObj.worldMatrix;
                    subTypeIndex[modelObj.subType]++;
                }
            }
        }

        /// <summary>
        /// Rewrites only colour and saturation, with the same ordering assumption as
        /// UpdateMatrixArrays.
        /// </summary>
        public void UpdateColourArrays()
        {
            for (int a = 0; a < typeCount; a++)
                this.subTypeIndex[a] = 0;

            for (int a = 0; a < count; a++)
            {
                ModelObject modelObj = objects[a] as ModelObject;
                //Only update the colour if the object is on screen (for the local player) and is marked as "active"
                if ((ProcessInactive || modelObj.active) && modelObj.IsVisible)
                {
                    this.matrixArray[modelObj.subType][this.subTypeIndex[modelObj.subType]].Colour = modelObj.maskColour;
                    this.matrixArray[modelObj.subType][this.subTypeIndex[modelObj.subType]].Saturation = modelObj.saturation;
                    subTypeIndex[modelObj.subType]++;
                }
            }
        }
               
        /// <summary>
        /// Draws a single model into every player viewport without instancing. gDevice and
        /// shaderTechnique are not used; the technique comes from techniques[subType].
        /// </summary>
        public void DrawModel(GraphicsDevice gDevice, Matrix world, Int32 shaderTechnique, Int32 subType, Vector4 maskColour, Boolean isMasked, float saturation)
        {
            ToonShader sh = singleEffects[subType];
            sh.Effect.CurrentTechnique = sh.Effect.Techniques[techniques[subType]];
            sh.MaxHeight = heights[subType];
            sh.lightPos = ScreenManager.colMan.worldLightPosition;
            sh.AniVector = ScreenManager.colMan.aniVector;
            sh.Saturation = saturation;
            sh.MaskOutputColour = maskColour;
            sh.IsMasked = isMasked;
            sh.World = world;

            foreach (ModelMesh mesh in this.models[subType].Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                    device.Indices = meshPart.IndexBuffer;
                    // All viewports are drawn while this mesh part is still bound, so the buffers
                    // are set once per part.
                    for (Int32 k=0;k<ScreenManager.colMan.players.InPartyHumanPlayers.Length;k++)
                    {
                        device.Viewport = ScreenManager.colMan.viewPorts[k];
                        sh.ViewProj = ScreenManager.colMan.viewProjs[k];
                        for (Int32 pInt = 0; pInt < sh.Effect.CurrentTechnique.Passes.Count; pInt++)
                        {
                            EffectPass pass = sh.Effect.CurrentTechnique.Passes[pInt];
                            pass.Apply();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                            ScreenManager.colMan.BatchCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-viewport form; the caller sets the viewport and passes viewProj.
        /// </summary>
        public void DrawModel(GraphicsDevice gDevice,Matrix viewProj, Matrix world, Int32 shaderTechnique, Int32 subType,Vector4 maskColour,Boolean isMasked,float saturation)
        {
            ToonShader sh = singleEffects[subType];
            sh.Effect.CurrentTechnique = sh.Effect.Techniques[techniques[subType]];
            sh.MaxHeight = heights[subType];
            sh.lightPos = ScreenManager.colMan.worldLightPosition;
            sh.AniVector = ScreenManager.colMan.aniVector;
            sh.Saturation = saturation;
            sh.MaskOutputColour = maskColour;
            sh.IsMasked = isMasked;
            sh.World = world;
            sh.ViewProj = viewProj;
            foreach (ModelMesh mesh in this.models[subType].Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                    device.Indices = meshPart.IndexBuffer;
                    
                    for (Int32 pInt = 0; pInt < sh.Effect.CurrentTechnique.Passes.Count; pInt++)
                    {
                        EffectPass pass = sh.Effect.CurrentTechnique.Passes[pInt];
                        pass.Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
                        ScreenManager.colMan.BatchCount++;
                    }
                }
            }
        }

    }
}
