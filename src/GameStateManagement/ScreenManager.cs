/*
 * Owns the stack of game screens and drives it each frame. LoadContent fills static fonts and
 * textures, creates the shared CollectionManager and the lomo filter, and loads any screens added
 * earlier. Update walks the screens from top to bottom, gives input only to the topmost screen
 * that is transitioning on or active, and marks lower screens as covered once a non-popup has been
 * passed; it also updates the party HUD, handles the feedback click and turns the loading spinner.
 * Draw paints the screens bottom-up, then the HUDs, the party HUD, the feedback button and the
 * spinner. Static members such as colMan, IsLoading, input and MenuCrumbs are shared with screens.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using DrasaZo;
#endregion
namespace GameStateManagement
{
    public class ScreenManager : DrawableGameComponent
    {
        public Game Game
        {
            get { return base.Game; }
        }
        public GraphicsDevice GraphicsDevice
        {
            get { return base.GraphicsDevice; }
        }

        
        /// <summary>
        /// Captured in the constructor. Add, Load and Remove use it to decide whether graphics
        /// content can be loaded or unloaded yet.
        /// </summary>
        IGraphicsDeviceService graphicsDeviceService;


        ContentManager content;
        public ContentManager Content
        {
            get { return content; }
        }


        SpriteBatch spriteBatch;
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }
        /// <summary>
        /// Null until LoadContent runs; screens read these statics directly.
        /// </summary>
        public static SpriteFont font;
        public static SpriteFont Font
        {
            get { return font; }
        }
        public static SpriteFont fontSmall;
        public static SpriteFont FontSmall
        {
            get { return fontSmall; }
        }
        public static SpriteFont fontLapTime;
        public static SpriteFont BackGroundFont;
        static Thread loadingThread;
        List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// A per-frame copy of screens, so screens added or removed while others update do not
        /// break the walk.
        /// </summary>
        List<GameScreen> screensToUpdate = new List<GameScreen>();

        public static Texture2D blankTexture;
        public static Texture2D MenuUnderline;
        public static Texture2D MenuArrow;
        public static Texture2D Galdalor;
        public static Texture2D Feedback;
        public static Texture2D VersionWarning;
        Rectangle FeedbackRect;

        public static LomoFilter LomoFilter;

        public static bool DoFeedBack;

        /// <summary>
        /// The feedback button shows once the game has loaded, and not while a level loads (the feedback screen
        /// needs the loaded game, and a loading screen removes the screens under it).
        /// </summary>
        bool FeedbackShown
        {
            // False while IsLoading is set, when there are no screens, or when the top screen is a
            // LoadingScreen.
            get { return !IsLoading && screens.Count > 0 && !(screens[screens.Count - 1] is LoadingScreen); }
        }

        public static string DefaultEmail = "";

        bool traceEnabled;
        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set { traceEnabled = value; }
        }

        float loadingRotation = 0f;

        MouseState _oldMouseState;

        public Game game;

        public Vector3 cameraPosition;
        
        public static CollectionManager colMan;

        public ScreenManager(Game game)
            : base(game)
        {
            content = new ContentManager(game.Services);
            this.game = game;

            graphicsDeviceService = game.Services.GetService(
                        typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            // The manager cannot work without the device service, so a missing one fails at
            // construction.
            if (graphicsDeviceService == null)
            {
                throw new InvalidOperationException("No graphics device service.");
            }
                
        }
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = content.Load<SpriteFont>("Content/menufont");
            fontSmall = content.Load<SpriteFont>("Content/smallfont");
            fontLapTime = content.Load<SpriteFont>("Content/LapTimeFont");
            BackGroundFont = content.Load<SpriteFont>("Content/backfont");


            blankTexture = content.Load<Texture2D>("Content/Img/blank");
            MenuUnderline = content.Load<Texture2D>("Content/Img/MenuUnderline");
            MenuArrow = content.Load<Texture2D>("Content/Img/MenuArrow");
            Galdalor = content.Load<Texture2D>("Content/Img/Galdalor");
            Feedback = content.Load<Texture2D>("Content/Img/Feedback");
            VersionWarning = content.Load<Texture2D>("Content/Img/VersionWarning");

            Rectangle vp = GraphicsDevice.Viewport.Bounds;

            // Anchored at the viewport's top-right corner. With a width of 1280 and a 64x32
            // texture, the rectangle is (1216, 0, 64, 32).
            FeedbackRect = new Rectangle(vp.Right - Feedback.Width, vp.Top, Feedback.Width, Feedback.Height);

            // Built after the shared fonts and textures are loaded; it is static, so every screen
            // reaches the same instance.
            colMan = new CollectionManager(this,Game, GraphicsDevice, vp.Width,vp.Height);

            // Screens added before the device existed did not load content in AddScreen, so they
            // load it here.
            foreach (GameScreen s in screens)
            {
                s.LoadGraphicsContent(true);
            }

            LomoFilter = new DrasaZo.LomoFilter(GraphicsDevice);
            LomoFilter.LoadContent(Content);
        }

        


        public override void Update(GameTime gameTime)
        {

            // Input is refreshed once, before any screen reads it.
            input.Update();

            screensToUpdate.Clear();

            for (int i = 0; i < screens.Count; i++)
            {
                screensToUpdate.Add(screens[i]);
            }


            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {


                // Taking screens from the end visits the top of the stack first.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);



                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // For a stack [A, B, C] with C a popup: C gets (false, false), takes the input and
                // sets focus; B gets (true, false) and, as a non-popup, sets covered; A gets
                // (true, true).
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            if (traceEnabled)
                TraceScreens();
            // colMan is null until LoadContent has run.
            if (colMan != null)
            {
                colMan.PartyHUD.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }

            // A left click on the feedback button, pressed this frame, opens the feedback screen once.
            MouseState mouseState = Mouse.GetState();
            if (FeedbackShown && !DoFeedBack && mouseState.LeftButton == ButtonState.Pressed && _oldMouseState.LeftButton == ButtonState.Released &&
                FeedbackRect.Contains(mouseState.X, mouseState.Y))
            {
                DoFeedBack = true;
                AddScreen(new FeedbackMenuScreen());
            }
            // Kept so that the next frame can tell a new press from a held button.
            _oldMouseState = mouseState;
            if (IsLoading)
            {
                // The spinner turns 360 degrees per second, so 0.5 s adds 180.
                loadingRotation += (float)gameTime.ElapsedGameTime.TotalSeconds * 360;
            }
        }

        
        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);


            
        }

        public override void Draw(GameTime gameTime)
        {
            // Reset at the start of each draw, so it counts only this frame's batches.
            colMan.BatchCount = 0;

            if (screens.Count == 0)
            {
                //Draw black screen before load
                GraphicsDevice.Clear(Color.Black);
            }
            else
            {
                GameScreen active = screens[screens.Count - 1];
                // The top screen alone decides whether the filter wraps the drawing of all
                // screens. active is captured once, so Begin and End stay paired.
                if (active.LomoEnabled)
                {
                    LomoFilter.Begin();
                }

                GraphicsDevice.Clear(Color.Black);

                // Drawn bottom-up, so higher screens paint over lower ones.
                for (int i = 0; i < screens.Count; i++)
                {
                    GameScreen screen = screens[i];

                    if (screen.ScreenState != ScreenState.Hidden)
                        screen.Draw(gameTime);
                }
                if (active.LomoEnabled)
                {
                    LomoFilter.End();
                }
                // The HUD pass runs after the filter has ended, so HUDs are drawn unfiltered and
                // on top of every screen.
                for (int i = 0; i < screens.Count; i++)
                {
                    GameScreen screen = screens[i];
                    if (screen.ScreenState != ScreenState.Hidden)
                        screen.DrawHUD();
                }

                // The party HUD is hidden while a loading screen is on top.
                if (colMan != null && !(screens[screens.Count-1] is LoadingScreen))
                { 
                    colMan.PartyHUD.Draw();
                }

                // The feedback button sits above the screens, in the top right corner.
                if (FeedbackShown)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(Feedback, FeedbackRect, Color.White);
                    spriteBatch.End();
                }

                if (IsLoading)
                {
                    int margin = 32;
                    // Scales the image to 32 pixels wide; a 128-pixel texture gives 0.25.
                    float scale=32f/Galdalor.Width;

                    
                    var titleSafeArea = graphicsDeviceService.GraphicsDevice.Viewport.TitleSafeArea;
                    // 32 pixels in from the bottom-right of the title-safe area. The origin is
                    // set, so this point is where the image spins.
                    Vector2 position = new Vector2(titleSafeArea.Right - margin,
                                                   titleSafeArea.Bottom - margin);

                    var centre=new Vector2(Galdalor.Width/2,Galdalor.Width/2);

                    

                    spriteBatch.Begin();
                    spriteBatch.Draw(Galdalor, position, null, Color.White, MathHelper.ToRadians(loadingRotation), centre, scale, SpriteEffects.None, 0f);
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Loads content immediately only once the device exists; otherwise LoadContent loads it
        /// later. The new screen goes on top.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            if (graphicsDeviceService!=null && graphicsDeviceService.GraphicsDevice != null)
            {
                screen.LoadGraphicsContent(true);
            }
            screens.Add(screen);
            

            

            
            
        }

        /// <summary>
        /// Pairs with LoadScreen: GameLoadScreen loads the background screen early and adds it
        /// later with this method, so its content is not loaded twice.
        /// </summary>
        public void AddScreenNoLoad(GameScreen screen)
        {
            screen.ScreenManager = this;
            screens.Add(screen);
        }

        /// <summary>
        /// Loads content without adding the screen to the list.
        /// </summary>
        public void LoadScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null)
            {
                screen.LoadGraphicsContent(true);
            }

        }
        /// <summary>
        /// The screen is also removed from screensToUpdate, so a screen removed mid-frame is not
        /// updated later in that frame.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (graphicsDeviceService != null && graphicsDeviceService.GraphicsDevice != null)
            {
                screen.UnloadGraphicsContent(true);
            }
            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }
        public GameScreen[] GetScreens()
        {
            // A copy, so callers can remove screens while iterating it, as LoadingScreen does.
            return screens.ToArray();
        }
        public GameScreen GotoMainMenu()
        {
            // The old screens are dropped directly rather than through RemoveScreen, so their
            // UnloadGraphicsContent is not called. The menu is returned for the caller to add, for
            // example from a LoadingScreen factory.
            screens.Clear();
            screens.Add(new BackgroundScreen());
            return new MainMenuScreen();
        }
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin();

            // alpha runs from 0 to 255; 255 covers the screen in opaque black and 0 leaves it
            // untouched.
            spriteBatch.Draw(blankTexture,
                             new Rectangle(0, 0, viewport.Width, viewport.Height),
                             new Color(0, 0, 0, alpha));

            spriteBatch.End();
        }
        
        static int MenuMoveSoundCount=11;
        static int menuSoundIndex = 0;
        public static void PlayMenuMoveSound(int index)
        {
            if (index >= MenuMoveSoundCount)
            {
                index = MenuMoveSoundCount - 1;
            }
            colMan.audioManager.soundBank.PlayCue("MenuMove");
        }

        public static void DrawCentreAligned(string name, Vector2 centre, SpriteFont font, SpriteBatch sb, Color colour, Color shadowColour)
        {
            Vector2 textSize = font.MeasureString(name);
            Vector2 stringPosition = centre + new Vector2(-textSize.X / 2, 0);

            // The shadow is drawn first, one pixel down-right in shadowColour, then the text in
            // colour over it. Text is centred horizontally only, with centre.Y as its top.
            sb.DrawString(font, name, stringPosition + Vector2.One, shadowColour);
            sb.DrawString(font, name, stringPosition, colour);
        }

        /// <summary>
        /// The thread is waited for only while IsLoading is set.
        /// </summary>
        public static void ExitGame()
        {
            if (IsLoading)
            {
                if (loadingThread != null)
                {
                    loadingThread.Join();
                }
            }
        }

        public static void RemoveCrumb()
        {
            // Popping from an empty list does nothing.
            if (MenuCrumbs.Count > 0)
            {
                MenuCrumbs.RemoveAt(MenuCrumbs.Count - 1);
            }

        }
        public static List<string> MenuCrumbs = new List<string>();
        
        /// <summary>
        /// Cleared by GameLoadScreen.Continue. It hides the feedback button, drives the spinner,
        /// and makes ExitGame wait for the loading thread.
        /// </summary>
        public static bool IsLoading = false;

        public static Vector2 ShadowOffset = new Vector2(1f, 1f);
        /// <summary>
        /// Shared by all screens and updated once per frame in Update.
        /// </summary>
        public static InputState input = new InputState();

    }
}
