/*
 * Renders a race track's sky, walls, ground, oil splats, shadows, decorations and minimap, and
 * answers ground queries by sampling CPU-side copies of the level textures. World X and Y run from
 * 0 to 200 and are mapped to texture pixels with Y flipped, so world Y 0 is the bottom row.
 * AddSkid queues skid stamps, RenderSkids draws them into a preserved render target, and the
 * ground shader reads that target as its bump texture; ResetSkids creates and clears the target.
 * LoadContent and then LoadLevel must run before Draw or any ground query, since they fill the
 * effect handles, textures and data arrays those read.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameStateManagement;

namespace DrasaZo
{
    public class BackGrounds
    {
        /// <summary>
        /// Ground texture bound to the per-pixel shader; its pixels are also copied into trackData
        /// so GetColour can read them without the GPU.
        /// </summary>
        public Texture2D TrackTexture;
        /// <summary>
        /// Its width and height drive every world-to-pixel conversion here, and its width sets the
        /// bounds that NormaliseTextureCoord clamps to.
        /// </summary>
        public Texture2D frictionTexture;
        private ContentManager content;
        private VertexBuffer pvb;
        private GraphicsDevice device;
        private Effect effect;
        private Effect basicEffect;
        private Effect wallEffect;
        private Effect oilEffect;
        private Effect racingLineEffect;
        private Effect decorationEffect;
        /// <summary>
        /// CPU copy of the friction texture read by GetFriction, IsOnTrack and GetAIItemZone;
        /// AddOil writes oil patches into this array only.
        /// </summary>
        private Color[] frictionData;
        private Color[] trackData;
        private bool clearDepth = true;
        private Model levelModel;
        private Model wallModel;
        private Model wallInnerModel;
        private Texture2D wallTexture;
        private Texture2D wallInnerTexture;
        private VertexDeclaration decl = null;
        /// <summary>
        /// Running total of the seconds passed to Update.
        /// </summary>
        float tickCount = 0;

        protected EffectParameter worldParam;
        protected EffectParameter diffuseTexParam;
        protected EffectParameter texWidthParam;
        protected EffectParameter viewProjParam;
        protected EffectParameter lightPosParam;
        protected EffectParameter MaxHeight;
        protected EffectParameter AniVector;
        protected EffectParameter Saturation;
        protected EffectParameter bumpTextureParam;
        protected EffectParameter skidTextureParam;
        protected EffectParameter decViewProj;
        protected EffectParameter decDiffuse;
        protected EffectParameter decLightPos;
        private EffectParameter frictionTextureParam;

        private RenderTarget2D renderTarget;
        private Model levelDecModel;
        private Texture2D levelDecTexture;
        private Texture2D skidmarkTexture;
        private Texture2D bumpResultTexture;
        private Texture2D sky;
        private Texture2D skidTexture;
        private Texture2D decorationEditTexture;
        private Texture2D trackMapTexture;
        private Texture2D truffleHunterIcon;
        private SpriteBatch spriteBatch;
        private Texture2D trackMarker;
        public Texture2D DefaultShadowTex;
        public Model DefaultShadowModel;

        //Skids
        Skid[] skidList = new Skid[200];
        /// <summary>
        /// Number of queued entries in skidList; RenderSkids draws that many and then sets it back
        /// to 0.
        /// </summary>
        int skidCount = 0;

        /// <summary>
        /// Cap on oil splats per reset; AddSkid also uses it as the bound for its random roll.
        /// </summary>
        const int maxOils = 20;
        int oilCount = 0;
        /// <summary>
        /// World matrices of the splats drawn by DrawOil; only the first oilCount entries are
        /// valid.
        /// </summary>
        Matrix[] oilList = new Matrix[maxOils];
        private Model oilModel;
        private Texture2D oilTexture;
        private Texture2D raceLineTexture;

        /// <summary>
        /// Defaults only; ResetSkids replaces both with the back buffer size when it first creates
        /// the skid target, and RenderSkids scales positions by them.
        /// </summary>
        int renderTargetSizeX = 4096;
        int renderTargetSizeY = 4096;
        float rendTargByMapSizeX;
        float rendTargByMapSizeY;
        /// <summary>
        /// One translation shared by the ground, both wall models and the decorations, so all of
        /// them stay aligned.
        /// </summary>
        Matrix world;

        /// <summary>
        /// Only stores the device and makes the sprite batch; nothing can be drawn until
        /// LoadContent and LoadLevel have run.
        /// </summary>
        public BackGrounds(GraphicsDevice device)
        {
            this.device = device;
            spriteBatch = new SpriteBatch(device);
        }

        /// <summary>
        /// Loads assets shared by every track and caches effect parameter handles; LoadLevel needs
        /// the content manager and handles stored here, so this must run first.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            this.content = content;
            world = Matrix.CreateTranslation(100, 100, 0);
            skidmarkTexture = content.Load<Texture2D>(@"Content\BackGrounds\skid");
            oilModel = content.Load<Model>(@"Content\Backgrounds\OilModel");
            oilTexture = content.Load<Texture2D>(@"Content\Backgrounds\OilSplat");
            raceLineTexture = content.Load<Texture2D>(@"Content\Backgrounds\RacingLine");
            skidTexture = content.Load<Texture2D>(@"Content\BackGrounds\skidTex");
            levelModel = content.Load<Model>(@"Content\BackGrounds\0");
            wallModel = content.Load<Model>(@"Content\BackGrounds\WallModel");
            wallInnerModel = content.Load<Model>(@"Content\BackGrounds\WallInnerModel");
            trackMarker = content.Load<Texture2D>(@"Content\BackGrounds\TrackMarker");
            truffleHunterIcon = content.Load<Texture2D>(@"Content\BackGrounds\TruffleHunterTrackMarker");
            DefaultShadowModel = content.Load<Model>(@"Content\BackGrounds\DefaultShadow");
            DefaultShadowTex = content.Load<Texture2D>(@"Content\BackGrounds\DefaultShadowTex");

            basicEffect = content.Load<Effect>(@"content\shaders\basiceffect2");
            basicEffect.Parameters["DiffuseTexture"].SetValue(wallInnerTexture);
            basicEffect.CurrentTechnique = basicEffect.Techniques[0];
            // Clone gives each wall, oil and racing-line effect its own parameter values, so each
            // keeps its own DiffuseTexture while sharing the shader.
            wallEffect = basicEffect.Clone();
            wallEffect.Parameters["DiffuseTexture"].SetValue(wallTexture);
            wallEffect.CurrentTechnique = wallEffect.Techniques[0];

            oilEffect = basicEffect.Clone();
            oilEffect.Parameters["DiffuseTexture"].SetValue(oilTexture);
            oilEffect.CurrentTechnique = oilEffect.Techniques[0];

            racingLineEffect = basicEffect.Clone();
            racingLineEffect.Parameters["DiffuseTexture"].SetValue(raceLineTexture);
            racingLineEffect.CurrentTechnique = racingLineEffect.Techniques[0];

            effect = content.Load<Effect>(@"content\shaders\PerPixelToonBump");

            decorationEffect = content.Load<Effect>(@"content\shaders\PerPixel");
            decorationEditTexture = content.Load<Texture2D>(@"Content\BackGrounds\DecorationEditTex");

            // Handles are looked up once here and reused every frame, so later code sets values
            // without searching the parameter collection by name.
            worldParam = effect.Parameters["World"];
            diffuseTexParam = effect.Parameters["diffuseTexture"];
            viewProjParam = effect.Parameters["ViewProj"];
            lightPosParam = effect.Parameters["lightPos"];
            MaxHeight = effect.Parameters["MaxHeight"];
            AniVector = effect.Parameters["AniVector"];
            AniVector.SetValue(0);
            Saturation = effect.Parameters["Saturation"];
            Saturation.SetValue(1);
            bumpTextureParam = effect.Parameters["bumpTexture"];
            frictionTextureParam = effect.Parameters["frictionTexture"];
            effect.Parameters["skidTexture"].SetValue(skidTexture);
            // Screen size is read once at load; a later back buffer resize does not reach the
            // shader through this code.
            effect.Parameters["screenWidth"].SetValue(device.PresentationParameters.BackBufferWidth);
            effect.Parameters["screenHeight"].SetValue(device.PresentationParameters.BackBufferHeight);

            // The decoration World matrix is set once here and never changed, unlike the ground
            // effect, which gets World again on each Draw.
            decorationEffect.Parameters["World"].SetValue(world);
            decViewProj = decorationEffect.Parameters["ViewProj"];
            decDiffuse = decorationEffect.Parameters["diffuseTexture"];
            decLightPos = decorationEffect.Parameters["lightPos"];
        }

        /// <summary>
        /// Loads one track's look and ground data, all named Content\BackGrounds\&lt;prefix&gt; plus:
        /// "Tex" the ground texture, "Friction" the ground data (R friction, G above 0 on the
        /// track, B the AI item zone), "Map" the minimap, "Sky" the backdrop, "Dec" the decoration
        /// model with its texture "DecTex", and "WallTex" and "WallInnerTex" for the wall models.
        /// Tex and Friction are read back into trackData and frictionData, so they must be
        /// square, uncompressed Color textures, Friction at least as large as Tex.
        /// </summary>
        public void LoadLevel(string filePrefix)
        {
            // Every asset of a track shares this prefix, for example prefix "1" loads
            // "Content\BackGrounds\1Tex", "Content\BackGrounds\1Friction" and so on.
            string name = @"Content\BackGrounds\" + filePrefix;

            TrackTexture = content.Load<Texture2D>(name + "Tex");
            trackData = new Color[TrackTexture.Width * TrackTexture.Height];
            TrackTexture.GetData(trackData);

            // A fresh copy also drops the oil that AddOil wrote into the last level's data.
            frictionTexture = content.Load<Texture2D>(name + "Friction");
            frictionData = new Color[frictionTexture.Width * frictionTexture.Height];
            frictionTexture.GetData(frictionData);

            trackMapTexture = content.Load<Texture2D>(name + "Map");
            sky = content.Load<Texture2D>(name + "Sky");
            levelDecModel = content.Load<Model>(name + "Dec");
            levelDecTexture = content.Load<Texture2D>(name + "DecTex");
            wallTexture = content.Load<Texture2D>(name + "WallTex");
            wallInnerTexture = content.Load<Texture2D>(name + "WallInnerTex");

            // Rebinds the new level's textures to the effects cached in LoadContent so the next
            // Draw uses them.
            diffuseTexParam.SetValue(TrackTexture);
            frictionTextureParam.SetValue(frictionTexture);
            decDiffuse.SetValue(levelDecTexture);
            basicEffect.Parameters["DiffuseTexture"].SetValue(wallInnerTexture);
            wallEffect.Parameters["DiffuseTexture"].SetValue(wallTexture);
        }
        

        /// <summary>
        /// Restets the skids with a new render target.
        /// </summary>
        public void ResetSkids()
        {
            GameOptions opt = ScreenManager.colMan.options;
            // The target is made only once and then reused; later calls just clear it, so its size
            // follows the back buffer of the first call.
            if (renderTarget == null)
            {
                //Create a render target for skids
                PresentationParameters pp = device.PresentationParameters;
                renderTargetSizeX = pp.BackBufferWidth;
                renderTargetSizeY = pp.BackBufferHeight;
                SurfaceFormat format = pp.BackBufferFormat;
                // PreserveContents keeps earlier stamps when the device switches targets, which
                // lets skids build up over many RenderSkids calls.
                renderTarget = new RenderTarget2D(device, renderTargetSizeX, renderTargetSizeY, false, format, pp.DepthStencilFormat, 0, RenderTargetUsage.PreserveContents);
            }
                //Set render target
                device.SetRenderTarget(renderTarget);

                //Clear the old edit with black
                device.Clear(new Color(0, 0, 0, 0));

                //Undo the render target & reapply the rendering to the skid texture
                device.SetRenderTarget(null);
            

            // The ground shader samples this same target, so anything drawn into it shows on the
            // track on the next Draw.
            bumpResultTexture = renderTarget;
            // Clears the oil visuals; oil written into frictionData stays until LoadLevel reloads
            // it.
            oilCount = 0;
        }

        /// <summary>
        /// Drains the skid queue into the preserved target: each queued skid becomes one small
        /// stamp at its map position.
        /// </summary>
        public void RenderSkids()
        {
            device.SetRenderTarget(renderTarget);
            spriteBatch.Begin();
            for (int i = 0; i < skidCount; ++i)
            {
                Skid skid = skidList[i];
                // World 0..200 maps onto the target's pixels with Y flipped; for example position
                // (50, 150) on a 1280x720 target lands at (320, 180).
                Vector2 pos = new Vector2(skid.position.X / 200.0f * renderTargetSizeX, (1.0f - skid.position.Y / 200.0f) * renderTargetSizeY);
                // The origin (64, 64) is the stamp's pivot, and the scale (0.02, 0.01) shrinks it
                // to a thin mark.
                spriteBatch.Draw(skidmarkTexture, pos, null, skid.colour, 0.0f, new Vector2(64.0f, 64.0f), new Vector2(0.02f, 0.01f), SpriteEffects.None, 0);
            }
            spriteBatch.End();
            // Emptying the queue here keeps each skid from being stamped twice, since the target
            // already holds it.
            skidCount = 0;

            //Apply lomo filter effect to the skids
            ScreenManager.LomoFilter.Begin();

            bumpResultTexture = renderTarget;
        }

        /// <summary>
        /// Clears the shared target and stamps white on every collision-grid cell whose height is
        /// above zero, so it replaces whatever skids were there.
        /// </summary>
        public void RenderVisibility()
        {
            device.SetRenderTarget(renderTarget);
            device.Clear(new Color(0, 0, 0, 1));
            spriteBatch.Begin();
            CollisionManager cols = ScreenManager.colMan.collisions;
            int count = 0;
            for (int x = 0; x < cols.maxGridX; ++x)
            {
                for (int y = 0; y < cols.maxGridY; ++y)
                {
                    if (ScreenManager.colMan.collisions.grid[x, y].height > 0)
                    {
                        // Grid index times the cell size gives a world coordinate; Y is flipped
                        // over the 0..200 range the same way as in RenderSkids.
                        Vector2 pos = new Vector2(x * cols._res * rendTargByMapSizeX, (1.0f - y * cols._res / 200.0f) * renderTargetSizeY);
                        spriteBatch.Draw(skidmarkTexture, pos, null, Color.White, 0.0f, new Vector2(64.0f, 64.0f), new Vector2(rendTargByMapSizeX / 128.0f * ScreenManager.colMan.collisions._res, rendTargByMapSizeY / 128.0f * ScreenManager.colMan.collisions._res), SpriteEffects.None, 0);
                    }
                }
            }
            spriteBatch.End();
            device.SetRenderTarget(null);

            // Rebinds the target as the bump texture, so the ground shader now samples this grid
            // stamp image.
            bumpResultTexture = renderTarget;
        }



        /// <summary>
        /// Draws the backgounds.
        /// </summary>
        public void Draw()
        {
            // Depth is off while sky and walls draw, so they never block the ground drawn after
            // them.
            device.DepthStencilState = DepthStencilState.None;
            spriteBatch.Begin();
            // One sky quad per human player, each in that player's screen rectangle.
            for (int i = 0; i < ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
            {
                spriteBatch.Draw(sky, ScreenManager.colMan.rects[i], Color.White);
                
            }
            // With three players the fourth screen quarter is empty; this fills the rectangle from
            // the view centre to twice it, for example (640, 360)–(1280, 720) when the centre is
            // (640, 360).
            if (ScreenManager.colMan.players.InPartyHumanPlayers.Length == 3)
            {
                Vector2 center = ScreenManager.colMan.ViewCenter;
                spriteBatch.Draw(ScreenManager.colMan.backgroundTexture, new Rectangle((int)center.X, (int)center.Y, (int)center.X, (int)center.Y), Color.White);
            }
            spriteBatch.End();

            DrawWall();

            device.DepthStencilState = DepthStencilState.Default;

            //Apply our perpixel effect, for the lighting, the shading and applying the skids
            effect.CurrentTechnique = effect.Techniques[0];
            EffectPass pass = effect.CurrentTechnique.Passes[0];
            // Shader values shared by every viewport are set once here; only ViewProj changes
            // inside the loop below.
            bumpTextureParam.SetValue(bumpResultTexture);
            lightPosParam.SetValue(ScreenManager.colMan.worldLightPosition);
            MaxHeight.SetValue(1);
            Saturation.SetValue(ScreenManager.colMan.saturation);
            worldParam.SetValue(world);

            //Apply the current effect to our model
            foreach (ModelMesh mesh in levelModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Buffers are bound once per mesh part, then the same part is drawn once for
                    // each player's viewport.
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    for (int i = 0; i < ScreenManager.colMan.players.InPartyHumanPlayers.Length; i++)
                    {
                        device.Viewport = ScreenManager.colMan.viewPorts[i];
                        viewProjParam.SetValue(ScreenManager.colMan.viewProjs[i]);
                        // Apply is called again after each ViewProj change so the new matrix
                        // reaches the GPU before the draw.
                        pass.Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                        ScreenManager.colMan.BatchCount++;
                    }
                }
            }

            // Oil and shadows draw with depth off, so they lie on the ground surface without depth
            // fighting it.
            device.DepthStencilState = DepthStencilState.None;
            //Draw the oil
            DrawOil();

            // Shadows of collectibles, enemies and bullets are skipped while paused; the general
            // shadow list still draws.
            if (!ScreenManager.colMan.IsPaused)
            {
                ScreenManager.colMan.collectibles.DrawShadows();
                ScreenManager.colMan.enemies.DrawShadows();
                ScreenManager.colMan.bullets.DrawShadows();
            }
            ScreenManager.colMan.shadows.Draw();
            device.DepthStencilState = DepthStencilState.Default;
            // Depth and counter-clockwise culling are restored before the decorations and sun,
            // which need normal 3D sorting.
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            DrawLevelDec();
            ScreenManager.colMan.sun.Draw();
        }


        /// <summary>
        /// Single-view version of Draw: one full-viewport sky, one ViewProj set before the loops,
        /// and no oil, shadows or sun.
        /// </summary>
        public void Draw(Matrix viewProj)
        {
            device.DepthStencilState = DepthStencilState.None;
            spriteBatch.Begin();
            spriteBatch.Draw(sky, new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), Color.White);
            spriteBatch.End();

            DrawWall(viewProj);

            device.DepthStencilState = DepthStencilState.Default;
            //Apply our perpixel effect, for the lighting, the shading and applying the skids
            effect.CurrentTechnique = effect.Techniques[0];
            EffectPass pass = effect.CurrentTechnique.Passes[0];
            bumpTextureParam.SetValue(bumpResultTexture);
            viewProjParam.SetValue(viewProj);
            lightPosParam.SetValue(ScreenManager.colMan.worldLightPosition);
            MaxHeight.SetValue(1);
            Saturation.SetValue(ScreenManager.colMan.saturation);
            worldParam.SetValue(world);

            //Apply the current effect to our model
            foreach (ModelMesh mesh in levelModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    pass.Apply();
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    ScreenManager.colMan.BatchCount++;
                }
            }

            device.DepthStencilState = DepthStencilState.None;
            device.DepthStencilState = DepthStencilState.Default;
            DrawLevelDec(viewProj);
        }

        /// <summary>
        /// Draws the oil model once per mesh part, per player viewport and per splat; for example 1
        /// part, 2 players and 3 splats give 6 draw calls.
        /// </summary>
        private void DrawOil()
        {
            if (oilCount < 1)
                return;

            EffectPass pass = oilEffect.CurrentTechnique.Passes[0];
            foreach (ModelMesh mesh in oilModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    for (int c = 0; c < ScreenManager.colMan.players.InPartyHumanPlayers.Length; c++)
                    {
                        device.Viewport = ScreenManager.colMan.viewPorts[c];
                        oilEffect.Parameters["ViewProj"].SetValue(ScreenManager.colMan.viewProjs[c]);
                        for (int count = 0; count < oilCount; count++)
                        {
                            // Each splat's own scale-and-translate matrix from AddOil moves the
                            // same model into place.
                            oilEffect.Parameters["World"].SetValue(oilList[count]);
                            pass.Apply();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            ScreenManager.colMan.BatchCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows each player's best racing line for ten lap markers, starting from the marker
        /// before their current count.
        /// </summary>
        private void DrawRacingLine()
        {
            if (ScreenManager.colMan.floors.lapMarkers.Count < 1)
                return;

            EffectPass pass = racingLineEffect.CurrentTechnique.Passes[0];
            // Reuses the oil model's geometry as the marker shape, drawn with the racing-line
            // texture.
            foreach (ModelMesh mesh in oilModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    for (int c = 0; c < ScreenManager.colMan.players.InPartyHumanPlayers.Length; c++)
                    {
                        PlayerObject player = ScreenManager.colMan.players.InPartyHumanPlayers[c];
                        device.Viewport = ScreenManager.colMan.viewPorts[c];
                        racingLineEffect.Parameters["ViewProj"].SetValue(ScreenManager.colMan.viewProjs[c]);
                        // A count of 0 wraps back to the last marker; for example with 4 markers
                        // and a count of 0 the walk visits 3, 0, 1, 2, 3, 0, 1, 2, 3, 0, so short
                        // tracks repeat markers.
                        int current = player.lapMarkerCount - 1;
                        if (current < 0)
                            current = ScreenManager.colMan.floors.lapMarkers.Count - 1;
                        for (int count = 0; count < 10; count++)
                        {
                            LapMarker marker = ScreenManager.colMan.floors.lapMarkers[current];
                            foreach (RacingLinePoint m in marker.BestRacingLine)
                            {
                                racingLineEffect.Parameters["World"].SetValue(m.World);
                                pass.Apply();
                                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                ScreenManager.colMan.BatchCount++;
                            }
                            current++;
                            if (current >= ScreenManager.colMan.floors.lapMarkers.Count)
                                current = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the inner walls with basicEffect and then the outer walls with wallEffect, each
        /// once per player viewport.
        /// </summary>
        private void DrawWall()
        {
            EffectPass pass = basicEffect.CurrentTechnique.Passes[0];
            foreach (ModelMesh mesh in wallInnerModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;

                    for (int c = 0; c < ScreenManager.colMan.players.InPartyHumanPlayers.Length; c++)
                    {
                        device.Viewport = ScreenManager.colMan.viewPorts[c];
                        basicEffect.Parameters["ViewProj"].SetValue(ScreenManager.colMan.viewProjs[c]);
                        basicEffect.Parameters["World"].SetValue(world);
                        pass.Apply();

                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                        ScreenManager.colMan.BatchCount += 1;
                    }
                }
            }
            // The outer walls switch to wallEffect, which LoadLevel gave the outer wall texture.
            pass = wallEffect.CurrentTechnique.Passes[0];
            foreach (ModelMesh mesh in wallModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;

                    for (int c = 0; c < ScreenManager.colMan.players.InPartyHumanPlayers.Length; c++)
                    {
                        device.Viewport = ScreenManager.colMan.viewPorts[c];
                        wallEffect.Parameters["ViewProj"].SetValue(ScreenManager.colMan.viewProjs[c]);
                        wallEffect.Parameters["World"].SetValue(world);
                        pass.Apply();

                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                        ScreenManager.colMan.BatchCount += 1;
                    }
                }
            }

        }
        /// <summary>
        /// Single-view version: one ViewProj set before the loop, and only wallModel is drawn,
        /// through basicEffect.
        /// </summary>
        private void DrawWall(Matrix viewProj)
        {
            // As in the split-screen path, the world offset goes in World only.
            basicEffect.Parameters["ViewProj"].SetValue(viewProj);
            basicEffect.Parameters["World"].SetValue(world);
            basicEffect.CurrentTechnique = basicEffect.Techniques[0];
            EffectPass pass = basicEffect.CurrentTechnique.Passes[0];
            foreach (ModelMesh mesh in wallModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    pass.Apply();

                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    ScreenManager.colMan.BatchCount++;
                }
            }

        }

        /// <summary>
        /// Draws the decoration model once per player viewport with the light position refreshed
        /// each frame; World was fixed in LoadContent.
        /// </summary>
        void DrawLevelDec()
        {
            decLightPos.SetValue(ScreenManager.colMan.worldLightPosition);
            decorationEffect.CurrentTechnique = decorationEffect.Techniques[0];
            EffectPass pass = decorationEffect.CurrentTechnique.Passes[0];
            int c;
            foreach (ModelMesh mesh in levelDecModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Parts with no primitives are skipped, so no empty draw call is issued for
                    // them.
                    if (part.PrimitiveCount > 0)
                    {
                        device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                        device.Indices = part.IndexBuffer;
                        for (c = 0; c < ScreenManager.colMan.players.InPartyHumanPlayers.Length; c++)
                        {
                            device.Viewport = ScreenManager.colMan.viewPorts[c];
                            decViewProj.SetValue(ScreenManager.colMan.viewProjs[c]);
                            pass.Apply();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            ScreenManager.colMan.BatchCount++;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Single-view version: it has no empty-part check and sets ViewProj once for all parts.
        /// </summary>
        void DrawLevelDec(Matrix viewProj)
        {
            decViewProj.SetValue(viewProj);
            decLightPos.SetValue(ScreenManager.colMan.worldLightPosition);
            decorationEffect.CurrentTechnique = decorationEffect.Techniques[0];
            EffectPass pass = decorationEffect.CurrentTechnique.Passes[0];
            foreach (ModelMesh mesh in levelDecModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    pass.Apply();
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    ScreenManager.colMan.BatchCount++;
                }
            }

        }
        static Vector4 green = Color.Green.ToVector4();
        static Vector4 red = Color.Red.ToVector4();
        /// <summary>
        /// Draws the minimap with a marker for each active truffle hunter and each in-game player,
        /// tinted by c; nothing is drawn in free look.
        /// </summary>
        public void DrawMap(SpriteBatch sBatch, Color c)
        {
            if (ScreenManager.colMan.IsFreeLook)
                return;
            // This default, used with four players, centres the map on the screen.
            Vector2 pos = ScreenManager.colMan.ViewCenter - new Vector2(trackMapTexture.Width / 2, trackMapTexture.Height / 2);
            if (ScreenManager.colMan.players.InPartyHumanPlayers.Length == 1)
            {
                // With one player the map sits at the bottom-left corner of the title-safe area.
                pos = new Vector2(ScreenManager.colMan.device.Viewport.TitleSafeArea.Left,
                                  ScreenManager.colMan.device.Viewport.TitleSafeArea.Bottom - trackMapTexture.Height);
            }
            else if (ScreenManager.colMan.players.InPartyHumanPlayers.Length == 2)
            {
                pos.X = CollectionManager.safeX;
                pos.Y = ScreenManager.colMan.device.Viewport.Height - trackMapTexture.Height - CollectionManager.safeY;
            }
            else if (ScreenManager.colMan.players.InPartyHumanPlayers.Length == 3)
            {
                // Moves the centred map by half the view centre, which puts its centre at 1.5
                // times the view centre, the middle of the empty fourth quarter.
                pos += new Vector2(ScreenManager.colMan.ViewCenter.X / 2, ScreenManager.colMan.ViewCenter.Y / 2);
            }
            sBatch.Draw(trackMapTexture, pos, c);
            
            foreach (EnemyObject truffle in ScreenManager.colMan.enemies.ActiveTruffleHunters)
            {
                // World 0..200 is scaled to map pixels with Y flipped; the 8-pixel offset is the
                // pivot for this icon.
                sBatch.Draw(truffleHunterIcon, pos + new Vector2(truffle.position.X / 200.0f * trackMapTexture.Width - 8,
                                (1 - truffle.position.Y / 200) * trackMapTexture.Height - 8), c);
            }

            foreach (PlayerObject player in ScreenManager.colMan.players.InGamePlayers)
            {
                // Player markers use a 4-pixel offset and keep the player's colour but take their
                // alpha from c, so they fade with the map.
                sBatch.Draw(trackMarker, pos + new Vector2(player.position.X / 200.0f * trackMapTexture.Width - 4,
                                (1 - player.position.Y / 200) * trackMapTexture.Height - 4), player.Colour.NewWithAlpha(c.A));
            }
        }

        #region interactions
        /// <summary>
        /// Adds new oil.
        /// </summary>
        /// <param name="pos"></param>
        public void AddOil(Vector3 pos)
        {
            // Past maxOils splats the call is ignored until ResetSkids sets the count back to 0.
            if (oilCount < maxOils)
            {
                // Clamping to 2..198 keeps the 16x16 patch below inside the array; with a
                // 1024-wide texture x runs from 10 to 1013, so the patch spans 2 to 1020.
                if (pos.X < 2)
                    pos.X = 2;
                else if (pos.X > 198)
                    pos.X = 198;

                if (pos.Y < 2)
                    pos.Y = 2;
                else if (pos.Y > 198)
                    pos.Y = 198;




                int x = (int)(pos.X / 200 * frictionTexture.Width);
                // Uses the width for the flip, which matches the height only because the friction
                // texture is square.
                int y = frictionTexture.Width - (int)(pos.Y / 200 * frictionTexture.Height);

                NormaliseTextureCoord(ref x);
                NormaliseTextureCoord(ref y);
                // A coordinate clamped to 0 would make the patch start at -8, so that case is
                // dropped.
                if (x == 0 || y == 0)
                    return;
                // Writes R = 64 over a 16x16 pixel patch centred on the spot; GetFriction reads
                // that as about 0.25 where the track flag G is above 0.
                for (int i = 0; i < 16; ++i)
                {
                    for (int j = 0; j < 16; ++j)
                    {
                        frictionData[(x + j - 8) + (y + i - 8) * frictionTexture.Width].R = 64;
                    }
                }
                // The visual splat is the oil model scaled by 1.5 at the clamped position.
                oilList[oilCount] = Matrix.CreateScale(1.5f) * Matrix.CreateTranslation(pos);
                oilCount++;
            }
        }

        /// <summary>
        /// Adds a skid to the map
        /// </summary>
        /// <param name="skid"></param>
        public void AddSkid(Skid skid)
        {
            // Only skids laid at ground height Z = 0 are kept.
            if (skid.position.Z != 0)
                return;

            // Squared distance moved divided by the frame time; for example 0.1 units in 0.016 s
            // gives 0.01 / 0.016 = 0.625, well above the 0.025 cut-off.
            float dist = new Vector3(skid.oldPosition.X - skid.position.X, skid.oldPosition.Y - skid.position.Y,
                                             skid.oldPosition.Z - skid.position.Z).LengthSquared() / skid.deltaTime;

            if (dist < 0.025f)
                return;

            Random rand = ScreenManager.colMan.rand;
            
            //Lerp the start 'n end to give a better indication of where the skid was laid
            skidListAdd(skid);
            // Four extra stamps at 1/4, 2/4, 3/4 and the whole way from position to oldPosition
            // fill the gap between frames; they carry a zero oldPosition.
            if (skid.oldPosition != Vector3.Zero && skid.position != skid.oldPosition)
            {
                for (int i = 1; i < 5; ++i)
                {
                    skidListAdd(new Skid(Vector3.Lerp(skid.position, skid.oldPosition, i / 4.0f), Vector3.Zero, skid.colour, skid.deltaTime));
                }
            }



            Vector2 skidpos = new Vector2(skid.position.X, skid.position.Y);

            // On low-friction ground, below 0.7, dirt particles may be thrown; off-track ground
            // reads as 0.71, so it produces none.
            if (GetFriction(skidpos) < 0.7f)
            {
                // Next(20) gives 0..19, so values 6..19 pass, about 70% of calls; the offset 0.2 -
                // Next(100)/500 ranges from 0.002 to 0.2, tinted with the ground colour under the
                // skid.
                if (rand.Next(maxOils) > 5)
                    ScreenManager.colMan.particles.NewDirt(new Vector3(skid.position.X + (0.2f - rand.Next(100) / 500f), skid.position.Y + (0.2f - rand.Next(100) / 500f), 0), Vector3.Zero, GetColour(skidpos));
            }

        }

        /// <summary>
        /// Copies colour and both positions into the next free slot.
        /// </summary>
        void skidListAdd(Skid skid)
        {
            // Accepts at most 199 entries per RenderSkids cycle; further skids are dropped until
            // the queue is drained.
            if (skidCount < 199)
            {
                skidList[skidCount].colour = skid.colour;
                skidList[skidCount].oldPosition = skid.oldPosition;
                skidList[skidCount].position = skid.position;
                skidCount++;
            }
        }
        #endregion

        /// <summary>
        /// Only adds the frame time to tickCount.
        /// </summary>
        public void Update(float deltaTime)
        {

            tickCount += deltaTime;
        }

        /// <summary>
        /// Returns the friction of a location
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public float GetFriction(Vector2 pos)
        {
            // For a 1024-square texture, world (100, 50) gives x = 512 and y = 1024 - 256 = 768;
            // world Y 0 gives y = 1024, which the clamp below moves to 1023.
            int x = (int)(pos.X / 200.0f * frictionTexture.Width);
            int y = frictionTexture.Width - (int)(pos.Y / 200.0f * frictionTexture.Height);

            // Out-of-range positions are clamped to the edge pixel here, so they return the edge's
            // friction instead of failing.
            NormaliseTextureCoord(ref x);
            NormaliseTextureCoord(ref y);

            Color c = frictionData[x + y * frictionTexture.Width];
            Vector4 val = c.ToVector4();

            //Is off track
            if (val.Y <= 0)
                return 0.710f;   //standerdize against the friction found on the track texture

            // R scaled to 0..1 is the friction; for example R = 64 gives about 0.25.
            return val.X;
        }

        /// <summary>
        /// Samples the ground texture with the same flipped mapping, clamped through
        /// NormaliseTextureCoord.
        /// </summary>
        public Color GetColour(Vector2 pos)
        {
            int x = (int)(pos.X / 200 * TrackTexture.Width);
            int y = TrackTexture.Width - (int)(pos.Y / 200 * TrackTexture.Height);

            NormaliseTextureCoord(ref x);
            NormaliseTextureCoord(ref y);

            return trackData[x + y * TrackTexture.Width];
        }

        /// <summary>
        /// The blue channel of the friction pixel, clamped to the edge, is cast straight to
        /// TrackItemTrigger, so its byte values must match that enum's values.
        /// </summary>
        public TrackItemTrigger GetAIItemZone(Vector2 pos)
        {
            int x = (int)(pos.X / 200 * frictionTexture.Width);
            int y = frictionTexture.Width - (int)(pos.Y / 200 * frictionTexture.Height);

            NormaliseTextureCoord(ref x);
            NormaliseTextureCoord(ref y);

            Color c = frictionData[x + y * frictionTexture.Width];
            return (TrackItemTrigger)c.B;
        }

        /// <summary>
        /// Returns whether the position is on the track
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsOnTrack(Vector3 pos)
        {
            int x = (int)(pos.X / 200.0f * frictionTexture.Width);
            int y = frictionTexture.Width - (int)(pos.Y / 200.0f * frictionTexture.Height);


            // Unlike GetFriction, any position whose pixel had to be clamped counts as off track.
            if (!NormaliseTextureCoord(ref x) || !NormaliseTextureCoord(ref y))
            {
                return false;
            }

            Color c = frictionData[x + y * frictionTexture.Width];
            Vector3 val = c.ToVector3();

            //Is on track
            return val.Y > 0;
        }

        /// <summary>
        /// force a texture corrdinate into the bounds of the texture
        /// </summary>
        /// <param name="val"></param>
        public bool NormaliseTextureCoord(ref int val)
        {
            // Clamps the coordinate to 0..width-1 of the friction texture and returns false when
            // it had to move it; IsOnTrack relies on that result, while the other callers ignore
            // it.
            bool inBounds = true;
            if (val >= frictionTexture.Width)
            {
                inBounds = false;
                val = frictionTexture.Width - 1;
            }
            else if (val < 0)
            {
                inBounds = false;
                val = 0;
            }
            return inBounds;
        }
    }
}
