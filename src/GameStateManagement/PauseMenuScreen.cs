#region Using Statements
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrasaZo;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen()
        {

            // Entries depend on the game type at construction time; only time trial offers track
            // and CC changes.
            GameOptions options = ScreenManager.colMan.options;

            MenuEntries.Add(new MenuEntry("Resume Game"));
            if (options.GameType == GameType.TimeTrial)                
            {
                MenuEntries.Add(new MenuEntry("Change Track",() => ScreenManager.AddScreen(new CupSelectMenuScreen())));
                MenuEntries.Add(new MenuEntry("Change CC Class", () => ScreenManager.AddScreen(new CCMenuScreen())));
                
            }
            MenuEntries.Add(new MenuEntry("Options", () => ScreenManager.AddScreen(new OptionsMenuScreen())));

            // Quitting asks for confirmation; the race ends only in QuitMessageBoxAccepted.
            MenuEntries.Add(new MenuEntry("Quit to Main Menu", () => QuitPrompt()));

            IsPopup = true;


            // Pausing silences karts and their vibration, looping gun and beam bullets, and the
            // music category; Resume and OnCancel restore them.
            foreach (PlayerObject player in ScreenManager.colMan.players.InGamePlayers)
            {
                player.PauseSoundAndVibration();
            }

            // Null pool slots are skipped; only Gun and BeamGun subtypes are stopped.
            foreach(BaseObject obj in ScreenManager.colMan.bullets.objects.Where(b => b != null && (b.subType == (int)BulletType.Gun || b.subType == (int)BulletType.BeamGun)))
            {
                BulletObject bullet = obj as BulletObject;
                bullet.StopSound();
            }

            AudioCategory acMusic = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
            acMusic.SetVolume(0f);

            ScreenManager.colMan.IsPaused = true;
        }

        /// <summary>
        /// Marks every party human as finished and then resumes via entry 0, so finished players'
        /// sounds stay off.
        /// </summary>
        private void FinishRace()
        {
            foreach (PlayerObject p in ScreenManager.colMan.players.InPartyHumanPlayers)
            {
                p.state = GameState.Finished;
            }

            OnSelectEntry(0);

        }

        /// <summary>
        /// Responds to the selected menu entry.
        /// </summary>

        protected override void OnSelectEntry(int entryIndex)
        {
            base.OnSelectEntry(entryIndex);


            switch (entryIndex)
            {
                // Sounds are restored only during a race or pre-race; the music, as on Back, in
                // any state.
                case 0: //Resume Race
                    if (ScreenManager.colMan.options.State == GameState.Race || ScreenManager.colMan.options.State == GameState.PreRace)
                    {
                        foreach (PlayerObject p in ScreenManager.colMan.players.InGamePlayers)
                        {
                            if (p.state != GameState.Finished)
                            {
                                p.ResumeSounds();
                            }
                        }
                    }
                    AudioCategory acMusic = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
                    acMusic.SetVolume(ScreenManager.colMan.options.MusicVolume);

                    ScreenManager.colMan.IsPaused = false;
                    ExitScreen();
                    break;

            }
        }


        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitPrompt()
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Are you sure you want to quit this race?");

            confirmQuitMessageBox.Accepted += QuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox);
        }


        /// <summary>
        /// Respond to Back button pressed.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();


            // Unlike Resume, Back restores player sounds only during Race, but it always restores
            // the music.
            if (ScreenManager.colMan.options.State == GameState.Race)
            {
                foreach (PlayerObject p in ScreenManager.colMan.players.InGamePlayers)
                {
                    if (p.state != GameState.Finished)
                    {
                        p.ResumeSounds();
                    }
                }
            }

            AudioCategory acMusic = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
            acMusic.SetVolume(ScreenManager.colMan.options.MusicVolume);
            ScreenManager.colMan.IsPaused = false;
            ExitScreen();
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to quit" message box.
        /// </summary>
        void QuitMessageBoxAccepted(object sender, EventArgs e)
        {
            // The race is ended before the menu screens are added, and options.Stop runs after
            // them, mirroring RaceCompleteScreen.Continue.
            ScreenManager.colMan.EndGame();
            ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music").SetVolume(ScreenManager.colMan.options.MusicVolume);

            ScreenManager.AddScreen(new BackgroundScreen());
            ScreenManager.AddScreen(new MainMenuScreen());
            ScreenManager.colMan.options.Stop();


            ScreenManager.colMan.audioManager.StartMenuMusic();


            ExitScreen();
        }


        void LoadMainMenuScreen(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// Draws the pause menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the pause menu.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);


            // The controls image fades with the screen transition.
            byte fadeAlpha = TransitionAlpha;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // The controls image is centred on the view centre.
            spriteBatch.Draw(ScreenManager.colMan.controlsTex,
                ScreenManager.colMan.ViewCenter - new Vector2(ScreenManager.colMan.controlsTex.Width / 2, ScreenManager.colMan.controlsTex.Height /2),
                Color.White.NewWithAlpha(fadeAlpha));

           spriteBatch.End();


            base.Draw(gameTime);
        }
    }
}
