/*
 * Shows the how-to-play pages one at a time and moves between them on menu input. Loading graphics
 * loads the active page at once, then starts a background thread that loads the remaining pages in
 * order and counts them in a static counter. Input may only move forward to a page the counter
 * shows as loaded, and a notice is drawn while the next page is pending. Leaving the screen
 * signals the thread to stop and returns to the main menu.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DrasaZo;

namespace GameStateManagement
{
    internal class HowToPlayScreen : GameScreen
    {
        #region Logic

        /// <summary>
        /// Static, so the content manager and the loaded-page count are shared by every instance of
        /// this screen; LoadGraphicsContent creates the manager only once.
        /// </summary>
        private static ContentManager content;
        private int _activeStepIndex = 0;
        private static int _loadedSteps = 0;
        private List<InstructionStep> _steps;
        private Thread loadingThread;
        /// <summary>
        /// Set by DoExit; the loading thread checks it before each page, so a page already loading
        /// still finishes.
        /// </summary>
        private volatile bool stopLoading;

        public HowToPlayScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            IsPopup = false;
            ShowsLogo = false;
            _steps = new List<InstructionStep>
                         {
                             new InstructionStep(0, "How to Play", "Right on stick or d-pad or 'A' button for next page.","'B' button to exit." ),
                             new InstructionStep(1, "Basic Steering", "Move the left stick left and right to turn the kart.", ""),
                             new InstructionStep(2, "Accelerating", "Right trigger controls the kart's throttle.", ""),
                             new InstructionStep(3, "Breaking/Reverse", "Left trigger controls the breaks, continue to hold for reverse.", ""),
                             new InstructionStep(4, "Power-sliding", "Hold in the left trigger while accelerating and turning.", "Note: Your kart charges a mini boost while sliding."),
                             new InstructionStep(5, "Shoot/Use Item","Move the right stick forward or back, item dependent.", "ie. Rockets shoot forward or backward, boost... boosts."),
                             new InstructionStep(6, "Cycle Through Items", "Move the right stick left and right to select the item you wish to use.", "Note: the truck only has one item so this does nothing."),
                             new InstructionStep(7, "Items", "", ""),
                         };
        }

        private InstructionStep _activeStep { get { return _steps[_activeStepIndex]; } }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services);
            }

            // The active page loads on this thread so it can be drawn at once; the count is reset
            // to 1 because it is static and may still hold an earlier instance's total.
            _activeStep.LoadContent(content);
            _loadedSteps = 1;

            ThreadStart ts = new ThreadStart(delegate
            {
                // Starts at 1 because the first page is already loaded; each finished page raises
                // the count that HandleInput and Draw read.
                for (int i = 1; i < _steps.Count && !stopLoading; ++i)
                {
                    _steps[i].LoadContent(content);
                    ++_loadedSteps;
                }
            });

            loadingThread = new Thread(ts);
            loadingThread.Start();
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Only a full unload releases the shared content.
            if (unloadAllContent)
            {
                content.Unload();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (this.IsActive)
            {
                float elapsedTime =
                    (float)gameTime.ElapsedGameTime.TotalSeconds;

                _activeStep.Update(elapsedTime);
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Start, pause and cancel only exit once tickCount exceeds 1; before that, they fall
            // through to the checks below.
            if (tickCount > 1f && (input.StartGame || input.PauseGame || input.MenuCancel))
            {
                DoExit();
            }
            else if (input.MenuSelect || input.MenuRight)
            {
                // Advances only when the next page is loaded or all pages are: with 3 pages loaded
                // (0 to 2) and page 1 showing, 2 > 1 allows the move, but on page 2 it waits.
                // Stepping past the last page clamps back and exits.
                if (_loadedSteps - 1 > _activeStepIndex ||
                    _loadedSteps == _steps.Count)
                {
                    ++_activeStepIndex;
                    if (_activeStepIndex == _steps.Count)
                    {
                        --_activeStepIndex;
                        DoExit();
                    }
                }
            }
            else if (input.MenuLeft)
            {
                --_activeStepIndex;
                if (_activeStepIndex < 0)
                {
                    _activeStepIndex = 0;
                }
            }
        }

        private void DoExit()
        {
            if (loadingThread != null)
            {
                // The thread is not joined; it stops at its next check.
                stopLoading = true;
            }
            ScreenManager.AddScreen(new MainMenuScreen());
            ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            byte fadeAlpha = TransitionAlpha;
            Color color = Color.White.NewWithAlpha(fadeAlpha);
            ScreenManager.SpriteBatch.Begin();

            // TransitionAlpha divided by 256 gives a fade factor from 0 to just under 1.
            _activeStep.Draw(ScreenManager.SpriteBatch, fadeAlpha / 256f, color);

            // This is exactly the case where HandleInput refuses to advance, so the notice
            // explains the wait; it is placed with its right and bottom edges on the title-safe
            // width and height.
            if (_loadedSteps - 1 <= _activeStepIndex && _loadedSteps < _steps.Count)
            {
                Viewport vp = ScreenManager.GraphicsDevice.Viewport;
                Vector2 textSize =
                    ScreenManager.Font.MeasureString("Next Screen Loading...");
                ScreenManager.SpriteBatch.DrawString(
                    ScreenManager.Font,
                    "Next Screen Loading...",
                    new Vector2(vp.TitleSafeArea.Width - textSize.X,
                        vp.TitleSafeArea.Height - textSize.Y),
                    color);
            }

            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion Logic
    }
}
