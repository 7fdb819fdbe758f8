/*
 * Shows a full-screen card, the Galdalor image with a message under it, while the next screen is
 * built. A static Load creates the screen with a factory, an optional follow-up action and flags,
 * adds it to the screen manager, then calls options.Stop. Once it is active and fully transitioned
 * on, Update runs the factory on the game thread, optionally after removing every other screen,
 * adds the result, runs the follow-up and exits. Draw fades the back buffer by the transition
 * alpha before drawing the card.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;
using DrasaZo;

namespace GameStateManagement
{
    class LoadingScreen : GameScreen
    {
        ContentManager content;

        public string Message = "";

        bool loadingIsSlow;
        bool fadeToBlack;
        
        Func<GameScreen> _loadNextScreen;
        Action _afterLoad;

        Thread loadingThread;
        GameScreen _resultScreen;
        bool _loadingFinished=false;

        /// <summary>
        /// Private, so instances come only from Load. Transitions take one second each way, and
        /// because the screen is not a popup, the screens below it are reported as covered.
        /// </summary>
        LoadingScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);
            ShowsLogo = false;
            IsPopup = false;
        }
                
        public static void Load(Func<GameScreen> loadNextScreen, bool loadingIsSlow)
        {
            // No follow-up action, no fade-out of the other screens, and an empty message.
            Load(loadNextScreen, null, loadingIsSlow, false,"");
        }
        
        public static void Load(Func<GameScreen> loadNextScreen, bool loadingIsSlow,bool fadeToBlack)
        {
            Load(loadNextScreen, null,loadingIsSlow, fadeToBlack);
        }

        public static void Load(Func<GameScreen> loadNextScreen, Action afterLoad, bool loadingIsSlow, bool fadeToBlack)
        {
            // The message defaults to the current level's name, so options.CurrentLevel must be
            // set before this overload is called.
            Load(loadNextScreen, afterLoad, loadingIsSlow, fadeToBlack, ScreenManager.colMan.options.CurrentLevel.Name);
        }

        public static void Load(Func<GameScreen> loadNextScreen, Action afterLoad, bool loadingIsSlow, bool fadeToBlack,string message)
        {
            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen();
            loadingScreen.Message = message;
            loadingScreen.loadingIsSlow = loadingIsSlow;
            loadingScreen._loadNextScreen = loadNextScreen;
            loadingScreen._afterLoad = afterLoad;
            loadingScreen.fadeToBlack = fadeToBlack;
            

            ScreenManager.colMan.ScreenManager.AddScreen(loadingScreen);

            // Stop is called right after the screen is queued, before any loading has started.
            ScreenManager.colMan.options.Stop();
        }

        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (ScreenState == ScreenState.Active &&
                TransitionPosition == 0)
            {
                // _loadingFinished stops the factory from running again on a later frame while
                // this screen is still in the list.
                if (loadingThread == null && !_loadingFinished)
                {
                    if (fadeToBlack)
                    {
                        // GetScreens returns a copy, so removing screens inside this loop does not
                        // disturb the iteration.
                        var screens = ScreenManager.GetScreens();
                        foreach (var screen in screens)
                        {
                            if (screen != this)
                            {
                                ScreenManager.RemoveScreen(screen);
                            }
                        }
                    }
                    // The factory runs synchronously inside Update, so this frame lasts as long as
                    // the build takes.
                    _resultScreen= _loadNextScreen();
                    _loadingFinished = true;
                    ScreenManager.AddScreen(_resultScreen);


                    // The follow-up runs after the new screen is already in the manager's list.
                    if (_afterLoad != null)
                    {
                        _afterLoad();
                    }
                    ExitScreen();
                }
            }
        }
        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);

            // Draw the loading indicator.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = ScreenManager.Font.MeasureString(Message);
            // Centres the text, then moves it 100 pixels down below the image. With a 1280x720
            // viewport and 200x40 text, it starts at (540, 340) and ends at (540, 440).
            Vector2 textPosition = (viewportSize - textSize) / 2;
            textPosition.Y += 100;
            Color color = Color.White.NewWithAlpha(TransitionAlpha);

            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(ScreenManager.Galdalor, new Vector2((viewport.Width - ScreenManager.Galdalor.Width) / 2, (viewport.Height - ScreenManager.Galdalor.Height) / 2), color);

            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, Message, textPosition, color);

            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
            

        }
    }
}
