using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrasaZo;
using GameStateManagement;

namespace BelbeTro
{
    /// <summary>
    /// The start: a 1280x720 window with the audio manager and the screen manager as components,
    /// and the load screen, which loads the game step by step and then opens the main menu.
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// Read by the collection manager while the screen manager loads its content, so it is
        /// added to Components, and initialised, first.
        /// </summary>
        public static AudioManager audioManager;

        GraphicsDeviceManager graphics;
        ScreenManager screenManager;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.GraphicsProfile = GraphicsProfile.HiDef;

            Content.RootDirectory = "Content";

            // The menus, the feedback button and its text boxes take the mouse.
            IsMouseVisible = true;

            audioManager = new AudioManager(this);
            Components.Add(audioManager);

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);

            // Shows the spinner until the load screen has finished.
            ScreenManager.IsLoading = true;
            screenManager.AddScreen(new GameLoadScreen());
        }

        protected override void Update(GameTime gameTime)
        {
            // The audio manager updates the engine only while there are race listeners; menu
            // music needs it the rest of the time.
            if (audioManager.listeners.Count == 0)
                audioManager.audioEngine.Update();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }
    }
}
