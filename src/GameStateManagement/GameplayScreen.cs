/*
 * Runs the race while this screen is up. Each Update advances colMan unless it is paused. The
 * first time LevelFinished reports true, the screen settles results, switches to PostRace, marks
 * every in-game player Complete, stops audio and pushes LevelTransitionScreen. Draw sets the
 * camera before colMan draws the world, then darkens the back buffer by fadeInAlpha. That value
 * fades the race in from black at the start and back up to half darkness after the finish. The HUD
 * is drawn only while the screen is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Created on the first full load and emptied by a full UnloadGraphicsContent.
        /// </summary>
        ContentManager content;

        float startDelay = 0f;

        /// <summary>
        /// Starts at 1 (fully black) and drops by one per second, so the race fades in over one
        /// second.
        /// </summary>
        float fadeInAlpha = 1;
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen()
        {
            this.TransitionOnTime = TimeSpan.FromSeconds(1.00);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.50);
        }


        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services);

            }
        }


        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
                content.Unload();
        }


        #endregion

        #region Update and Draw

        /// <summary>
        /// Latch so the end-of-race steps run only once, although LevelFinished keeps being checked
        /// every unpaused frame.
        /// </summary>
        bool levelFinished = false;
        /// <summary>
        /// Updates the state of the game.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // coveredByOtherScreen is passed as false, so a covering screen does not make this one
            // transition off.
            base.Update(gameTime, otherScreenHasFocus, false);

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (!GameStateManagement.ScreenManager.colMan.IsPaused)
            {
                GameStateManagement.ScreenManager.colMan.Update(delta);
                if (GameStateManagement.ScreenManager.colMan.LevelFinished(delta))
                {
                    if (!levelFinished)
                    {
                        levelFinished = true;
                        // Results are calculated before the state moves to PostRace and before the
                        // players are marked Complete.
                        GameStateManagement.ScreenManager.colMan.players.CalculateRaceResult();
                        GameStateManagement.ScreenManager.colMan.options.State = DrasaZo.GameState.PostRace;
                        DrasaZo.PlayerObject[] list = GameStateManagement.ScreenManager.colMan.players.InGamePlayers;
                        foreach (DrasaZo.PlayerObject p in list)
                        {
                            p.state = DrasaZo.GameState.Complete;
                        }
                        GameStateManagement.ScreenManager.colMan.audioManager.Stop();
                        this.ScreenManager.AddScreen(new LevelTransitionScreen());

                    }
                }
            }
            if (levelFinished)
            {
                // After the finish, the fade climbs at one per second and holds at 0.5, leaving
                // the scene half dark behind the transition screen.
                fadeInAlpha += delta;
                if (fadeInAlpha > 0.5f)
                {
                    fadeInAlpha = 0.5f;
                }
            }
            else
            {
                fadeInAlpha -= delta;
                if (fadeInAlpha < 0.0f)
                {
                    fadeInAlpha = 0.0f;
                }
            }

        }


        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Pause, start or an open Guide pushes the pause menu, except while the shop is
            // active.
            if ((input.PauseGame || input.StartGame || Guide.IsVisible) && !GameStateManagement.ScreenManager.colMan.Shop.IsActive)
            {
                this.ScreenManager.AddScreen(new PauseMenuScreen());
            }

        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            SetupCamera((float)gameTime.ElapsedGameTime.TotalSeconds);
            // Skid marks render only when the screen has fully transitioned on.
            if (TransitionPosition == 0)
            {
                GameStateManagement.ScreenManager.colMan.backGround.RenderSkids();
            }
            
            GameStateManagement.ScreenManager.colMan.Draw(GameStateManagement.ScreenManager.colMan.view, GameStateManagement.ScreenManager.colMan.proj);

            if (fadeInAlpha > 0)
                this.ScreenManager.FadeBackBufferToBlack((int)(255 * fadeInAlpha));
            base.Draw(gameTime);
        }

        public override void DrawHUD()
        {

            if (this.IsActive)
            {
                // The HUD fades with the transition; TransitionPosition 0 gives full strength.
                GameStateManagement.ScreenManager.colMan.DrawHUD(1f - TransitionPosition);

            }

            base.DrawHUD();
        }

        void SetupCamera(float deltaTime)
        {
            // Aspect comes from the device viewport current at draw time.
            float aspect = (float)this.ScreenManager.GraphicsDevice.Viewport.Width / (float)this.ScreenManager.GraphicsDevice.Viewport.Height;
            float FOV = MathHelper.PiOver4;
            float nearPlane = 1.0f;
            float farPlane = 1500.0f;

            // Each frame moves 10×dt of the remaining gap toward editCamTargetPos. At 60 frames
            // per second that is about a sixth of the gap.
            float deltaAmount = deltaTime * 10.0f;
            GameStateManagement.ScreenManager.colMan.editCamPos += (GameStateManagement.ScreenManager.colMan.editCamTargetPos - GameStateManagement.ScreenManager.colMan.editCamPos) * deltaAmount;
            // Looks straight down at the z = 0 plane beneath the camera, with +Y as up. Setting
            // view and proj here, before colMan.Draw, means the world draws with this frame's
            // camera.
            GameStateManagement.ScreenManager.colMan.view = Matrix.CreateLookAt(GameStateManagement.ScreenManager.colMan.editCamPos, new Vector3(GameStateManagement.ScreenManager.colMan.editCamPos.X, GameStateManagement.ScreenManager.colMan.editCamPos.Y, 0), new Vector3(0, 1, 0));
            GameStateManagement.ScreenManager.colMan.proj = Matrix.CreatePerspectiveFieldOfView(FOV, aspect, nearPlane, farPlane);
        }


        /// <summary>
        /// Sets alpha blending, counter-clockwise culling and full depth testing and writing.
        /// </summary>
        public static void SetDeviceRenderState(GraphicsDevice device)
        {

            device.BlendState = BlendState.AlphaBlend;

            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.DepthStencilState = DepthStencilState.Default;
        }

        #endregion
    }
}
