using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        public MainMenuScreen()
        {
            // The main menu is the root, so the breadcrumb trail restarts here.
            ScreenManager.MenuCrumbs.Clear();
            // The grid coordinates put Play, Instructions, Options and Credits in row 0, with Exit
            // under Credits.
            MenuEntries.Add(new MenuEntry("Play", true, MenuGraphic.Play, 0, 0, () => PlayGame()));
            MenuEntries.Add(new MenuEntry("Instructions", true, MenuGraphic.Instructions, 1, 0, 
                () => LoadingScreen.Load(() => new HowToPlayScreen(), true)));
            MenuEntries.Add(new MenuEntry("Options", true, MenuGraphic.Options, 2, 0, () => 
                ScreenManager.AddScreen(new OptionsMenuScreen())));
            MenuEntries.Add(new MenuEntry("Credits", true, MenuGraphic.Credits, 3, 0, () =>
                ScreenManager.AddScreen(new CreditsScreen())));
            // Exit opens the quit confirmation. Because of its name no select cue plays here;
            // ExitMessageBoxAccepted plays it instead.
            MenuEntries.Add(new MenuEntry("Exit", true, MenuGraphic.Back, 3, 1, () =>
                OnCancel()));
            

            // Resets are skipped if colMan is not yet set. Draw, Update and PlayGame use colMan
            // without this check.
            if (ScreenManager.colMan != null)
            {
                ScreenManager.colMan.options.State = GameState.PlayerSelect;
                // Clear hud, may have quit out of season or quit out of race on part of player.
                ScreenManager.colMan.PartyHUD.Reset();
                ScreenManager.colMan.options.PlayerWithControl = null;
                ScreenManager.colMan.options.GameLoopType = GameLoopType.Series;

                // Iterate all party players and set them to be out of game / party.
                foreach (PlayerObject player in ScreenManager.colMan.players.InPartyPlayers)
                {
                    // Only party players are reset here; InitPlayerPositions resets every player.
                    player.inGame = false;
                    player.inParty = false;
                }
                // Start menu music.
                ScreenManager.colMan.audioManager.StartMenuMusic();
            }

            
            ShowsLogo = true;
        }


        void PlayGame()
        {
            // Players are reset before the select screen is added, and this screen then exits.
            InitPlayerPositions();
            ScreenManager.AddScreen(new PlayerSelectScreen());
            ExitScreen();
        }

        void DoPurchase()
        {
            // If player is signed in, do nothing, else, do sign in message box.
            if (ScreenManager.input.ActivePlayer != null && ((PlayerIndex)ScreenManager.input.ActivePlayer).CanBuyGame())
            {
                Guide.ShowMarketplace((PlayerIndex)ScreenManager.input.ActivePlayer);
            }
            else
            {
                MessageBoxScreen messageBox = new MessageBoxScreen("Current profile can't purchase, do you wish to sign in?");
                messageBox.Accepted += SignInMessageBoxAccepted;
                ScreenManager.AddScreen(messageBox);
            }
        }


        void SignInMessageBoxAccepted(object sender, EventArgs e)
        {
            // The max players that can be signed in is 4.
            Guide.ShowSignIn(4, false);
        }
        
        /// <summary>
        /// Initializes all players positions to the players select screen positions.
        /// </summary>
        private void InitPlayerPositions()
        {
            ScreenManager.colMan.PartyHUD.Clear();
            ScreenManager.colMan.options.PlayerWithControl = null;
            foreach (PlayerObject player in ScreenManager.colMan.players.objects)
            {
                player.state = GameState.PlayerSelect;

                player.inGame = false;
                player.inParty = false;
            }
        }


        #region Handle Input


        /// <summary>
        /// When the user cancels the main menu, ask if
        /// they want to exit the sample.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();
            const string message = "Quit to the dashboard?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ExitMessageBoxAccepted(object sender, EventArgs e)
        {
            
            // Played here because the menu skips the select cue for the "Exit" entry.
            ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuSelect");
            ScreenManager.ExitGame();

            ScreenManager.Game.Exit();
        }

        #endregion


        #region Draw

        public override void Draw(GameTime gameTime)
        {
            // Read once so every colour in this frame uses the same alpha.
            byte TransitionAlpha = this.TransitionAlpha;
            Color col = Color.White.NewWithAlpha(TransitionAlpha);

            
            
            // Position the render area for trial support text.
            Rectangle titleSafe = ScreenManager.colMan.device.Viewport.TitleSafeArea;
            // Bottom-right corner of the title-safe area, inset by the trial texture's size.
            Vector2 trialPos = new Vector2( 
                titleSafe.X + titleSafe.Width - ScreenManager.colMan.trialTex.Width,
                titleSafe.Y + titleSafe.Height - ScreenManager.colMan.trialTex.Height);

            
            
            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();
            if (ScreenManager.colMan.isTrial)
            {
                sb.Draw(ScreenManager.colMan.trialTex, trialPos, col);
            }

            // Draw cup tables.
            Viewport view = ScreenManager.colMan.device.Viewport;

            // The cup table is placed 320 px in from the left and 60 px below the vertical middle.
            Vector2 cupTablePos = new Vector2(view.X + 320, view.Y + view.Height / 2 + 60);
            
            CupProgressTable.DrawAll(cupTablePos, sb, col);
            sb.End();
            base.Draw(gameTime);
        }


        #endregion


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Refreshed every update, so Draw's trial banner follows Guide.IsTrialMode.
            ScreenManager.colMan.isTrial = Guide.IsTrialMode;

        }
    }
}
