/*
 * Shows the results table as a popup after a race and advances in two steps chosen by
 * galdalorToggle. The first step, Continue, runs after one second or on any confirm or cancel
 * input: it sets the toggle, and when only one round is played it returns to the main menu and
 * stops the game options. The second step, Finish, runs after a further second or input: it clears
 * race stats, opens the party finish or party screen depending on the round count, passes control
 * to the next human player and exits.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using DrasaZo;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// Shows the results table over the top of the game once a race
    /// is complete, then moves on to the next round.
    /// </summary>
    class RaceCompleteScreen : GameScreen
    {


        ContentManager content;
        /// <summary>
        /// False until Continue has run; picks which step the next timeout or key press performs.
        /// </summary>
        bool galdalorToggle = false;


        /// <summary>
        /// Constructor.
        /// </summary>
        public RaceCompleteScreen()
        {
            IsPopup = true;
            this.BackMode = BackgroundMode.Checker;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created once and reused when graphics content reloads.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services);
        }


        /// <summary>
        /// Unloads content for the screen.
        /// </summary>
        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Content is only released when all content is being unloaded.
            if (unloadAllContent)
                content.Unload();
        }


        /// <summary>
        /// Updates the results table and moves on after a short delay.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                // Seconds, so the tickCount > 1 check below waits one second.
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Time only builds up while this screen is active.
                this.tickCount += elapsed;

                ScreenManager.colMan.resultsTable.Update(elapsed);

                // After Continue, tickCount is reset, so Finish waits another full second.
                if (this.tickCount > 1)
                {
                    if (galdalorToggle == false)
                    {
                        Continue();
                        tickCount = 0;
                    }
                    else
                    {
                        Finish();
                    }
                }
            }
        }


        /// <summary>
        /// Handles user input. 
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Confirm and cancel do the same thing, each playing the menu sound. A key press does
            // not reset tickCount: if Continue is triggered by input at 0.7 s, Finish follows
            // about 0.3 s later on its own.
            if (input.StartGame || input.PauseGame || input.MenuSelect)
            {
                ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");

                if (galdalorToggle == false)
                {
                    Continue();
                }
                else
                    Finish();
            }
            else if (input.MenuCancel)
            {
                ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuMove");

                if (galdalorToggle == false)
                {
                    Continue();
                }
                else
                    Finish();
            }
        }


        /// <summary>
        /// Cancelling does nothing on this screen.
        /// </summary>
        protected override void OnCancel()
        {
        }

        private void Finish()
        {
            foreach (PlayerObject p in ScreenManager.colMan.players.InGamePlayers)
            {
                p.stats.ClearRaceStats();
            }

            // The check is strictly greater: with MaxPartyRoundCount 3, a PartyRoundCount of 4
            // opens the finish screen and 3 opens the party screen.
            if (ScreenManager.colMan.options.PartyRoundCount > ScreenManager.colMan.options.MaxPartyRoundCount)
                this.ScreenManager.AddScreen(new PartyFinishScreen());
            else
                ScreenManager.AddScreen(new PartyScreen());
            PassOnPlayerControl();
            ExitScreen();
        }

        private void Continue()
        {
            galdalorToggle = true;
            // A single-round game goes straight back to the main menu instead of waiting for
            // Finish.
            if (ScreenManager.colMan.options.MaxPartyRoundCount == 1)
            {
                ScreenManager.colMan.options.State = GameState.PlayerSelect;
                ScreenManager.AddScreen(new BackgroundScreen());
                ScreenManager.AddScreen(new MainMenuScreen());
                ScreenManager.colMan.options.Stop();
                ExitScreen();
            }
        }

        /// <summary>
        /// Hands control to the next human in InPartyHumanPlayers, wrapping at the end: with three
        /// players, a holder at index 2 moves to 3, which wraps to 0. A null holder leaves things
        /// unchanged; otherwise the holder must be in the array, since the search loop has no other
        /// bound.
        /// </summary>
        private static void PassOnPlayerControl()
        {
            if (ScreenManager.colMan.options.PlayerWithControl == null)
                return;
            
            int playerNum = 0;

            while (ScreenManager.colMan.players.InPartyHumanPlayers[playerNum] != ScreenManager.colMan.options.PlayerWithControl)
                playerNum++;
            
            playerNum++;
            
            if (playerNum >= ScreenManager.colMan.players.InPartyHumanPlayers.Length)
                playerNum = 0;
            
            ScreenManager.colMan.options.PlayerWithControl = ScreenManager.colMan.players.InPartyHumanPlayers[playerNum];
            ScreenManager.colMan.resultsTable.SetPlayerWithControl(ScreenManager.colMan.options.PlayerWithControl);
        }


        /// <summary>
        /// Draws the results table.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {


            // The results table fades with the screen transition.
            byte fadeAlpha = TransitionAlpha;

            // The results table fades in and out with the screen transition.
            Color color = Color.White.NewWithAlpha(fadeAlpha);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;


            // Drawing goes to the results table, which is given the faded colour and the screen's
            // shadow colour.
            ScreenManager.colMan.resultsTable.Draw(spriteBatch, color, ShadowColour);


            base.Draw(gameTime);
        }

    }
}
