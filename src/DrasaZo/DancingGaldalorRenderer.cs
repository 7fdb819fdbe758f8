/*
 * Renders a podium scene with up to three dancing figures tied to players, with an optional awards
 * overlay and penalty balloons above heads. LoadContent must run before drawing. It loads the
 * podium and six body-part models, gives them to each figure's bones, builds a fixed camera and
 * clones two toon shaders. SetPlayers binds the first three players to figures in array order, and
 * its isFullView flag decides whether Update advances the awards and Draw shows them. Draw clears
 * only depth, then draws the podium, each bound figure as a body with head or as an avatar, the
 * penalty decorations, and finally the awards inside a sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class DancingGaldalorRenderer
    {
        Model podium;
        Texture2D podiumTexture;
        public Texture2D bodyTexture;
        ToonShader galdalorShader;
        ToonShader podiumShader;
        Matrix view;
        Matrix proj;
        Matrix viewProj;
        Vector4 whiteCol = Color.White.ToVector4();

        /// <summary>
        /// Array order is the order SetPlayers binds players in. The constructor raises index 0
        /// highest at the centre and puts index 1 at X -1.2 and index 2 at X 1.2.
        /// </summary>
        public DancingGaldalor[] galdalors = new DancingGaldalor[3]
        {
            new DancingGaldalor(null,1),
            new DancingGaldalor(null,.6f),
            new DancingGaldalor(null,.3f)
        };

        /// <summary>
        /// Slots hold body, crutch, left arm, right arm, leg and foot; the leg and foot models are
        /// each shared by the left and right bones.
        /// </summary>
        public Model[] models = new Model[6];
        FireWorks fWorks=new FireWorks();
        PodiumAwards Awards = new PodiumAwards();
        bool drawsAwards = false;

        Vector3 camPos = new Vector3(0,-4,2);

        /// <summary>
        /// Heights of .6, .3 and .1 make the first figure stand tallest on the podium, with the
        /// other two lower at either side.
        /// </summary>
        public DancingGaldalorRenderer()
        {
            galdalors[0].position.Z=.6f;
            galdalors[1].position.Z=.3f;
            galdalors[1].position.X=-1.2f;
            galdalors[2].position.Z=.1f;
            galdalors[2].position.X=1.2f;
        }
        
        public void LoadContent(ContentManager content)
        {
            podiumTexture = content.Load<Texture2D>("Content/Fighters/PodiumTex");
            podium=content.Load<Model>("Content/Fighters/Podium");
            bodyTexture = content.Load<Texture2D>("Content/DefaultModelTex");

            models[0]=content.Load<Model>("Content/Fighters/DancingBody");
            models[1]=content.Load<Model>("Content/Fighters/DancingCrutch");
            models[2]=content.Load<Model>("Content/Fighters/DancingArmL");
            models[3]=content.Load<Model>("Content/Fighters/DancingArmR");
            models[4]=content.Load<Model>("Content/Fighters/DancingLeg");
            models[5] = content.Load<Model>("Content/Fighters/DancingFoot");

            foreach (DancingGaldalor d in galdalors)
            {
                // The head bone gets no model because the head is drawn separately through
                // colMan.heads in DrawGaldalors.
                d.Bones[(int)DDBone.Head].model = null;
                d.Bones[(int)DDBone.Body].model = models[0];
                d.Bones[(int)DDBone.Crutch].model = models[1];
                d.Bones[(int)DDBone.ArmL].model = models[2];
                d.Bones[(int)DDBone.ArmR].model = models[3];
                d.Bones[(int)DDBone.LegL].model = models[4];
                d.Bones[(int)DDBone.LegR].model = models[4];
                d.Bones[(int)DDBone.FootL].model = models[5];
                d.Bones[(int)DDBone.FootR].model = models[5];
                d.LoadContent(content);
            }

            // The projection is built only once here, so it keeps the viewport aspect ratio seen
            // at load time.
            float aspectRatio = GameStateManagement.ScreenManager.colMan.device.Viewport.AspectRatio;
            float fieldOfView = MathHelper.PiOver4;

            float nearClipPlane = .01f;
            float farClipPlane = 50;
            // The fixed camera sits 4 units back and 2 up, looks at a point 1 unit up, and uses Z
            // as up.
            view = Matrix.CreateLookAt(camPos, new Vector3(0, 0, 1), Vector3.UnitZ);
            proj = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearClipPlane, farClipPlane);
            viewProj = view * proj;
            
            podiumShader = GameStateManagement.ScreenManager.colMan.Shaders.CloneToon();
            podiumShader.lightPos = new Vector4(0, -10, 10, 1);
            podiumShader.Diffuse = podiumTexture;
            podiumShader.MaskOutputColour = Color.White.ToVector4();
            // The podium mesh is turned 180 degrees about Z to face the camera side.
            podiumShader.World = Matrix.CreateRotationZ(MathHelper.ToRadians(180));
            podiumShader.ViewProj = viewProj;

            galdalorShader = GameStateManagement.ScreenManager.colMan.Shaders.CloneToon();
            galdalorShader.Diffuse = bodyTexture;
            galdalorShader.lightPos = new Vector4(0, -10, 10, 1);
            galdalorShader.ViewProj = viewProj;

        }

        /// <summary>
        /// Every figure is cleared first, so figures beyond the player count stay unbound and are
        /// skipped when drawing. For example, two players bind figures 0 and 1, and figure 2 stays
        /// null.
        /// </summary>
        public void SetPlayers(PlayerObject[] players, bool isFullView)
        {
            drawsAwards = isFullView;
            int count = players.Length < 3 ? players.Length : 3;
            foreach (DancingGaldalor d in galdalors) d.player = null;

            for (int i = 0; i < count; i++)
            {
                galdalors[i].player = players[i];
            }
        }

        internal void Update(float deltaTime)
        {
            foreach (DancingGaldalor d in galdalors)
            {
                d.Update(deltaTime);
            }
            // Awards only advance while the full view is shown, matching when Draw renders them.
            if (drawsAwards)
            {
                Awards.Update(deltaTime, galdalors);
            }
        }

        public void Draw(SpriteBatch sb, Color c)
        {
            // Only the depth buffer is cleared, so the 3D scene draws over whatever colour is
            // already on screen without being hidden by earlier depth.
            GameStateManagement.ScreenManager.colMan.device.Clear(ClearOptions.DepthBuffer, Color.Black, 1, 0);
            GameStateManagement.GameplayScreen.SetDeviceRenderState(GameStateManagement.ScreenManager.colMan.device);
            DrawPodium(c);
            DrawGaldalors(c);
            DrawPenalties();

            if (drawsAwards)
            {
                // Culling is turned off before the sprite batch runs the award drawing.
                GameStateManagement.ScreenManager.colMan.device.RasterizerState = RasterizerState.CullNone;
                sb.Begin();
                Awards.Draw(sb, c, galdalors);
                sb.End();
            }
        }

        private void DrawGaldalors(Color c)
        {
            foreach (DancingGaldalor d in galdalors)
            {
                if (d.player != null)
                {
                    // The alpha of c is copied into the mask colour's W, so the figure fades
                    // together with the passed colour while keeping the player's own tint.
                    Vector4 argbColour=c.ToVector4();
                    Vector4 maskCol = d.player.maskColour;
                    maskCol.W = argbColour.W;

                    Matrix viewProj = view * proj;
                    // Figures use the part-model body plus a head from colMan.heads when headIndex
                    // is below GALDALORHEADS or the player has no avatar; otherwise the avatar
                    // path draws the whole figure.
                    if (d.player.headIndex < CollectionManager.GALDALORHEADS || d.player.Avatar == null)
                    {
                        DrawBody(viewProj, d, maskCol);
                        GameStateManagement.ScreenManager.colMan.heads.DrawModel(GameStateManagement.ScreenManager.colMan.device, viewProj, d.Bones[(int)DDBone.Head].matrix, 0, d.player.headIndex, maskCol, false, 1f);
                    }
                    else
                    {
                        d.DrawAvatar(view, proj, argbColour, viewProj);
                    }
                }
            }
        }
        
        /// <summary>
        /// One shared shader draws bone indices 1 through 8, resetting World per bone. Each mesh
        /// part is drawn once per effect pass, and every draw call adds one to BatchCount.
        /// </summary>
        private void DrawBody(Matrix viewProj,DancingGaldalor d, Vector4 maskCol)
        {
            GraphicsDevice device = GameStateManagement.ScreenManager.colMan.device;
            galdalorShader.MaskOutputColour = maskCol;
            galdalorShader.ViewProj = viewProj;

            for (int i = 1; i < 9; i++)
            {
                galdalorShader.World = d.Bones[i].matrix;
                foreach(ModelMesh mesh in d.Bones[i].model.Meshes)
                {
                    foreach(ModelMeshPart part in mesh.MeshParts)
                    {
                        device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                        device.Indices=part.IndexBuffer;
                        for(int j = 0; j < galdalorShader.Effect.CurrentTechnique.Passes.Count; j++)
                        {
                            EffectPass pass = galdalorShader.Effect.CurrentTechnique.Passes[j];
                            pass.Apply();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            GameStateManagement.ScreenManager.colMan.BatchCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The podium takes its tint and alpha from c, so it fades with the rest of the scene.
        /// </summary>
        private void DrawPodium(Color c)
        {
            GraphicsDevice device = GameStateManagement.ScreenManager.colMan.device;
            podiumShader.MaskOutputColour = c.ToVector4();

            foreach (ModelMesh mesh in podium.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    
                    for(int i = 0; i < podiumShader.Effect.CurrentTechnique.Passes.Count; i++)
                    {
                        EffectPass pass =podiumShader.Effect.CurrentTechnique.Passes[i];
                        pass.Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);            
                        GameStateManagement.ScreenManager.colMan.BatchCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when penalties are enabled in the options. It uses the viewProj field set in
        /// LoadContent and each figure's headMatrix.
        /// </summary>
        private void DrawPenalties()
        {
            if (GameStateManagement.ScreenManager.colMan.options.PenaltiesEnabled)
            {
                foreach (DancingGaldalor d in galdalors)
                {
                    PlayerObject p = d.player;
                    if (p != null)
                    {
                        if (p.stats.penaltyCount > 0)
                        {
                            GameStateManagement.ScreenManager.colMan.playerDecoration.DrawModel(GameStateManagement.ScreenManager.colMan.device, viewProj, d.headMatrix, 0, (int)PlayerDecorationType.BalloonHat, Vector4.One, false, 1f);
                            // The balloon line is stretched by the penalty count and raised 0.38
                            // in head space. For example, 3 penalties scale X by 1.3 and Z by 3
                            // before the head matrix is applied.
                            Matrix line = Matrix.CreateScale(new Vector3(1 + (p.stats.penaltyCount * 0.1f), 1, p.stats.penaltyCount)) * Matrix.CreateTranslation(new Vector3(0, 0, 0.38f)) * d.headMatrix;
                            GameStateManagement.ScreenManager.colMan.playerDecoration.DrawModel(GameStateManagement.ScreenManager.colMan.device, viewProj, line, 0, (int)PlayerDecorationType.Balloon, Vector4.One, false, 1f);
                        }
                    }
                }
            }
        }
    }
}
