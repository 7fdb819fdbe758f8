/*
 * Loads a custom effect, two textures and two models, then draws a spinning sun with a ray model
 * around it. In Battle and Infection, Update fills one world matrix per in-party human player,
 * placed at that player's X/Y and height 5. In other modes it fills a single sun matrix at height
 * 12 that eases toward colMan.worldLightPosition. Draw renders the rays, then the sun body, in
 * every player's viewport. In Battle, each viewport shows the other players' suns but not its own;
 * other modes draw world[0] only. LoadContent must run before Draw.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class Sun
    {



        Effect basicEffect;
        EffectParameter worldViewProjParam;
        EffectParameter saturationParam;
        EffectParameter diffuseParam;
        Texture2D diffuseTex;
        Texture2D rayTex;
        Model model;
        Model rayModel;

        public void LoadContent(ContentManager content)
        {
            basicEffect = content.Load<Effect>("Content\\Shaders\\basiceffect");
            this.worldViewProjParam = basicEffect.Parameters["WorldViewProj"];
            this.diffuseParam = basicEffect.Parameters["diffuseTexture"];
            this.saturationParam = basicEffect.Parameters["Saturation"];
            diffuseTex = content.Load<Texture2D>("Content\\Misc\\SunTex");
            rayTex = content.Load<Texture2D>("Content\\Misc\\SunRayTex");
            model = content.Load<Model>("Content\\Misc\\SunModel");
            rayModel = content.Load<Model>("Content\\Misc\\SunRayModel");
        }


        /// <summary>
        /// Update writes one slot per in-party human player, so the party cannot exceed four here.
        /// </summary>
        Matrix[] world = new Matrix[4];
        public Vector3 position = new Vector3(100, 100, 10);
        float tickCount = 0;
        public void Update(float deltaTime)
        {
            // tickCount accumulates seconds, and the rotation uses tickCount × 10, a spin of 10
            // radians per second.
            tickCount += deltaTime;
            if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Battle || GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Infection)
            {
                var players = GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers;
                for (int i = 0; i < players.Length; i++)
                {
                    // Fixed height 5, separate from the eased position field used in the other
                    // modes.
                    world[i] = Matrix.CreateRotationZ(tickCount * 10) * Matrix.CreateTranslation(new Vector3(players[i].Position.X, players[i].Position.Y, 5));
                }
            }
            else
            {
                Vector3 dest = new Vector3(GameStateManagement.ScreenManager.colMan.worldLightPosition.X, GameStateManagement.ScreenManager.colMan.worldLightPosition.Y, 12);
                // Moves 100*dt of the gap per frame, at most the whole gap, so a slow frame lands
                // on the light instead of overshooting it.
                position -= (position - dest) * MathHelper.Min(100.0f * deltaTime, 1f);
                world[0] = Matrix.CreateRotationZ(tickCount * 10) * Matrix.CreateTranslation(position);
            }


        }
        public void Draw()
        {
            // With DepthRead, nearer geometry hides the sun, but neither model writes depth, so
            // the body drawn second covers the rays drawn first.
            GameStateManagement.ScreenManager.colMan.device.DepthStencilState = DepthStencilState.DepthRead;
            DrawModel(this.rayModel, this.rayTex);
            DrawModel(this.model, this.diffuseTex);
            // Restores depth writing for whatever draws next.
            GameStateManagement.ScreenManager.colMan.device.DepthStencilState = DepthStencilState.Default;
        }
        void DrawModel(Model mod, Texture2D tex)
        {
            // Texture and saturation are set before the loops, and each pass.Apply below sends
            // them to the device along with the matrix.
            diffuseParam.SetValue(tex);
            saturationParam.SetValue(GameStateManagement.ScreenManager.colMan.saturation);

            basicEffect.CurrentTechnique = basicEffect.Techniques[0];
            EffectPass pass = basicEffect.CurrentTechnique.Passes[0];

            GraphicsDevice device = GameStateManagement.ScreenManager.colMan.device;

            if (GameStateManagement.ScreenManager.colMan.options.GameType == GameType.Battle)
            {
                foreach (ModelMesh mesh in mod.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // Buffers are bound once per mesh part and reused for every viewport.
                        device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                        device.Indices = part.IndexBuffer;

                        for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
                        {
                            device.Viewport = GameStateManagement.ScreenManager.colMan.viewPorts[i];
                            for (int j = 0; j < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; j++)
                            {
                                // Skipping j == i keeps a player's own sun out of their own
                                // viewport. With two players, viewport 0 draws world[1] and
                                // viewport 1 draws world[0].
                                if (i != j)
                                {
                                    worldViewProjParam.SetValue(world[j] * GameStateManagement.ScreenManager.colMan.viewProjs[i]);
                                    pass.Apply();
                                    device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0,
                                            part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                    // BatchCount counts every draw call.
                                    GameStateManagement.ScreenManager.colMan.BatchCount++;
                                }


                            }
                        }
                    }
                }
            }
            else
            {
                foreach (ModelMesh mesh in mod.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                        device.Indices = part.IndexBuffer;

                        for (int i = 0; i < GameStateManagement.ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
                        {
                            device.Viewport = GameStateManagement.ScreenManager.colMan.viewPorts[i];
                            // Every mode except Battle draws world[0] in all viewports. In
                            // Infection, that is the first player's matrix from Update.
                            worldViewProjParam.SetValue(world[0] * GameStateManagement.ScreenManager.colMan.viewProjs[i]);
                            pass.Apply();
                            device.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0,
                                    part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            GameStateManagement.ScreenManager.colMan.BatchCount++;

                        }
                    }
                }
            }
        }
    }
}
