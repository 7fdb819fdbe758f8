using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Diagnostics;
using GameStateManagement;

namespace GameStateManagement
{
    class GameLoadScreen : GameScreen
    {
        bool IsInitialised = false;
        bool IsLoaded = false;

        const string _loading = "Loading (";

        int _activeStep = 1;
        string[] _messages = new string[] 
        { 
            "",
            "Back screen", 
            "UI Bits",
            "Shaders",
            "Backgrounds",
            "Wheels",
            "Galdalors", 
            "Party table",
            "Shadows",
            "Particles",
            "Menu bits",
            "Mad galdalors",
            "Bullets",
            "Coins",
            "Heads",
            "Floors",
            "BOOMS!",
            "Suns",
            "Decorations",
            "Speach bubbles",
            "Dancing Galdalors",
            "Shops",
            "Organising options",
            "Preloading first level",
            "Enjoy!",
            "Enjoy!",
            "Enjoy!"
        };
        DateTime _lastTime=DateTime.Now;
        string _elapsedTime="";

        ContentManager content;
        Texture2D _fore;
        BackgroundScreen _backScreen;

        public GameLoadScreen()
        {
            
            
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            LomoEnabled = false;
        }
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                if (content == null)
                    content = new ContentManager(ScreenManager.Game.Services);

                _fore = content.Load<Texture2D>("Content\\Img\\DictionaryTerm");
                

            }
        }
        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
                content.Unload();
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);

            if (IsActive && TransitionAlpha == 255)
            {
                 if (!IsLoaded)
                {
                    if (_activeStep < 25)
                    {
                        DoLoad(_activeStep);
                        _activeStep++;
                    }
                }
                 

            }

            if (IsLoaded)
            {
                IsLoaded = false;
                ScreenManager.AddScreenNoLoad(_backScreen);
                Continue();
            }

            
        }
        void Continue()
        {
            ScreenManager.IsLoading = false;

            // The menu goes on first, so that the sign-in question stays above it and takes the input.
            ScreenManager.AddScreen(new MainMenuScreen());
            if (!ScreenManager.colMan.options.BypassStorage
                && (ScreenManager.colMan.storageDevice == null || !ScreenManager.colMan.storageDevice.IsConnected))
            {
                if (!ScreenManager.colMan.options.LookupProfileData())
                {
                    var m = new MessageBoxScreen("No profiles signed in, unable to save... would you like to sign in now?");
                    m.Accepted += new EventHandler<EventArgs>(SignInMessageBoxAccepted);
                    m.Cancelled += new EventHandler<EventArgs>(SignInMessageBoxCancelled);
                    ScreenManager.AddScreen(m);
                }
            }
            ExitScreen();
        }
        void SignInMessageBoxAccepted(object sender, EventArgs e)
        {
            Guide.ShowSignIn(4, false);
            ScreenManager.colMan.options.LookupProfileData();
        }
        void SignInMessageBoxCancelled(object sender, EventArgs e)
        {
            ScreenManager.colMan.options.BypassStorage = true;
        }
        
        public override void Draw(GameTime gameTime)
        {
            // Draw the loading indicator.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;

            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);


            SpriteBatch sb = ScreenManager.SpriteBatch;

            sb.Begin();

            Vector2 pos=new Vector2((viewport.Width - _fore.Width) / 2, (viewport.Height - _fore.Height) / 2);



            sb.Draw(_fore, pos, Microsoft.Xna.Framework.Color.White);


            Vector2 fontTitlePos = new Vector2(viewport.Width / 2+475, viewport.Height / 2-320);

            sb.DrawString(ScreenManager.font, _loading + Math.Min(_activeStep, 23) + "/23)..." + _messages[_activeStep], fontTitlePos, Color.White, MathHelper.ToRadians(90f), new Vector2(0.5f, 0.5f), 1f, SpriteEffects.None, 0f);

            sb.End();


            

            base.Draw(gameTime);

        }

        public override void HandleInput(InputState input)
        {

        }

        public void DoLoad(int step)
        {
            switch (step)
            {
                case 1:
                    _backScreen = new BackgroundScreen();
                    _backScreen.content = this.ScreenManager.Content;
                    ScreenManager.LoadScreen(_backScreen);
                    break;
                case 24:
                    IsLoaded = true;
                    break;
                
            }



            ScreenManager.colMan.LoadContent(this.ScreenManager.Content, step);
            _elapsedTime = "(" + DateTime.Now.Subtract(_lastTime).TotalSeconds.ToString("n2") + ")";
            _lastTime = DateTime.Now;
#if DEBUG
            Debug.WriteLine(_loading + _messages[_activeStep] + _elapsedTime);
#endif

        }

        



    }
}
