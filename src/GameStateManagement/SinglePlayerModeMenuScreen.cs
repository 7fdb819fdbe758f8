/*
 * Builds the single-player menu: three mode entries, the Items and Laps settings, and Back. Each
 * mode writes the game type, loop type and round count into the shared GameOptions, adds a crumb,
 * and opens the CCMenuScreen. Items and Laps cycle their setting in place, and Back returns to
 * player selection.
 */
using System;
using Microsoft.Xna.Framework;
using DrasaZo;

namespace GameStateManagement
{
    class SinglePlayerModeMenuScreen : MenuScreen
    {
        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public SinglePlayerModeMenuScreen() :
            base()
        {
            // A crumb is added when the screen is built; each choice appends a suffix crumb, and
            // cancelling clears them all.
            ScreenManager.MenuCrumbs.Add("Single Player");

            MenuEntries.Add(new MenuEntry("Race Series", true, MenuGraphic.RaceSeries, 0, 0,
                delegate { DoRace(); }));
            MenuEntries.Add(new MenuEntry("Single Race", true, MenuGraphic.RaceSeries, 1, 0,
                delegate { DoSingleRace(); }));
            MenuEntries.Add(new MenuEntry("Time Trial", true, MenuGraphic.TimeTrial, 2, 0,
  delegate { DoTimeTrial(); }));
            // The texture is given as a delegate reading the options, not a fixed graphic, so it
            // can reflect the setting after each cycle.
            MenuEntries.Add(new MenuEntry("Items", true, delegate { return ScreenManager.colMan.options.GetItemTexture(); }, 0, 1, delegate { ScreenManager.colMan.options.CycleItemMode(); }));
            MenuEntries.Add(new MenuEntry("Laps", true, delegate { return ScreenManager.colMan.options.GetLapsTexture(); }, 1, 1, delegate { ScreenManager.colMan.options.CycleLapCount(); }));

            MenuEntries.Add(new MenuEntry("Back", true, MenuGraphic.Back, 2, 1, delegate { OnCancel(); }));
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// One of the selections has been chosen.
        /// </summary>
        void DoRace()
        {
            GameOptions options = ScreenManager.colMan.options;
            options.GameType = GameType.Race;
            ScreenManager.MenuCrumbs.Add("-Series");
            // Race modes fill the party before opening the next screen; Time Trial does not.
            ScreenManager.colMan.players.FillParty();
            options.GameLoopType = GameLoopType.Series;
            // A series runs five rounds, while a single race runs one.
            options.MaxPartyRoundCount = 5;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        void DoSingleRace()
        {
            GameOptions options = ScreenManager.colMan.options;
            options.GameType = GameType.Race;
            GameStateManagement.ScreenManager.MenuCrumbs.Add("-Single Race");
            ScreenManager.colMan.players.FillParty();
            options.GameLoopType = GameLoopType.Single;
            options.MaxPartyRoundCount = 1;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        void DoTimeTrial()
        {
            GameOptions options = ScreenManager.colMan.options;
            // Time Trial uses the Single loop with one round.
            options.GameType = GameType.TimeTrial;
            GameStateManagement.ScreenManager.MenuCrumbs.Add("-Time Trial");
            options.GameLoopType = GameLoopType.Single;
            options.MaxPartyRoundCount = 1;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        /// <summary>
        /// When the user cancels the menu, go back to the player select screen.
        /// </summary>
        protected override void OnCancel()
        {
            // Order: base cancel, switch state to PlayerSelect, clear all crumbs, open
            // PlayerSelectScreen, then exit this screen.
            base.OnCancel();
            ScreenManager.colMan.options.State = GameState.PlayerSelect;
            GameStateManagement.ScreenManager.MenuCrumbs.Clear();
            ScreenManager.AddScreen(new PlayerSelectScreen());
            ExitScreen();
        }
    }
}
