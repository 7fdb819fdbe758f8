/*
 * Popup screen over a star background that shows four text images, plays an intro cue once and
 * waits for the player to confirm. Once tickCount exceeds 1, any start, pause, select or cancel
 * input sets the WinnerTakesItAll option. In party play it then opens the mode menu; otherwise it
 * moves to the next level through the loading screen. Either way the screen then closes itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using DrasaZo;

namespace GameStateManagement
{
    class WinnerTakesItAllScreen : GameScreen
    {
        ContentManager content;
        /// <summary>
        /// Each entry takes an asset name, two vectors and a float that TextDropIn interprets. All
        /// four are loaded, updated and drawn together in array order.
        /// </summary>
        TextDropIn[] text = new TextDropIn[] 
        {
            new TextDropIn("WTA0", new Vector2(-362, -351), new Vector2(0, 1), 0.25f),
            new TextDropIn("WTA1", new Vector2(-254, -114), new Vector2(0, -1), 0.75f),
            new TextDropIn("WTA2", new Vector2(-231, 114), new Vector2(1, 0), 0.75f),
            new TextDropIn("WTA3", new Vector2(0, 114), new Vector2(-1, 0), 1.5f),
        };

        /// <summary>
        /// Limits the intro cue to a single play over the life of the screen.
        /// </summary>
        private bool introPlayed = false;

        #region Initialization

        public WinnerTakesItAllScreen()
        {
            BackMode = BackgroundMode.Stars;

            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            IsPopup = true;

            ShowsLogo = false;
        }
        #endregion

        #region Load/Unload
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created only once, so a reload reuses it.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services);

            for (int i = 0; i < text.Length; i++)
            {
                text[i].LoadContent(content);
            }
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // A partial unload keeps the text assets loaded.
            if (unloadAllContent)
                content.Unload();
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Text updates and the intro cue run only while this screen is active.
            if (IsActive)
            {
                if (!introPlayed)
                {
                    ScreenManager.colMan.audioManager.soundBank.PlayCue("WinnerTakesItAll");
                    introPlayed = true;
                }
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                for (int i = 0; i < text.Length; i++)
                {
                    text[i].Update(elapsed);
                }
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Input is ignored until tickCount passes 1, so a press held over from the previous
            // screen does not dismiss this one at once.
            if (tickCount > 1 && (input.StartGame || input.PauseGame || input.MenuSelect || input.MenuCancel))
            {
                GameOptions options = ScreenManager.colMan.options;
                options.WinnerTakesItAll = true;

                if (options.GameLoopType == GameLoopType.Party)
                {
                    this.ScreenManager.AddScreen(new ModeMenuScreen());
                }
                else
                {
                    options.SelectNextLevel();

                    // The preload and start calls are passed as callbacks for the loading screen
                    // to run.
                    LoadingScreen.Load(() => options.PreloadEvent(),
                                       () => options.StartEvent(),
                                       true,
                                       true);
                }

                ExitScreen();
            }
        }

        /// <summary>
        /// Left empty, so the base cancel handling does not run; cancel input is handled in
        /// HandleInput instead.
        /// </summary>
        protected override void OnCancel()
        {
        }

        public override void Draw(GameTime gameTime)
        {
            // TransitionAlpha fades all the text in and out with the screen transition.
            byte fade = TransitionAlpha;

            Color col = ColorExtensions.NewWithAlpha(Color.White, fade);

            this.ScreenManager.SpriteBatch.Begin();
            for (int i = 0; i < text.Length; i++)
            {
                text[i].Draw(this.ScreenManager.SpriteBatch, col);
            }
            this.ScreenManager.SpriteBatch.End();

            
            base.Draw(gameTime);
        }

        #endregion
    }
}
