/*
 * Builds the multiplayer menu: two entries choose a game loop and go on to the next menu screen,
 * and the rest cycle or toggle shared game options. Each option entry takes a function for its
 * graphic, so the picture is re-read from the current options instead of being fixed when the menu
 * is built. Breadcrumbs are added on entry and on each choice, and cleared when the menu is
 * cancelled.
 */
using System;
using DrasaZo;

namespace GameStateManagement
{
    internal class MultiPlayerModeMenuScreen : MenuScreen
    {
        public MultiPlayerModeMenuScreen()
        {
            // The last three entries capture this local, taken once at construction; the others
            // look up options again through colMan on each call.
            GameOptions options = ScreenManager.colMan.options;

            ScreenManager.MenuCrumbs.Add("Muliplayer");

            MenuEntries.Add(new MenuEntry("Race Series", true, MenuGraphic.RaceSeries, 0, 0, () => DoSeries()));
            MenuEntries.Add(new MenuEntry("Party", true, MenuGraphic.Party, 0, 1, () => DoParty()));

            MenuEntries.Add(new MenuEntry("Laps", true, () => ScreenManager.colMan.options.GetLapsTexture(), 1, 0, () => ScreenManager.colMan.options.CycleLapCount()));
            MenuEntries.Add(new MenuEntry("Party Rounds", true, () => GetRoundsTexture(), 1, 1, () => ScreenManager.colMan.options.CyclePartyRoundCount()));
            MenuEntries.Add(new MenuEntry("Items", true, () => ScreenManager.colMan.options.GetItemTexture(), 2, 0, () => ScreenManager.colMan.options.CycleItemMode()));

            // CPUOff when HumanOnly is true and CPUOn when CPU racers are on; Penalties and WTA
            // below use their Off/On pairs the same way.
            MenuEntries.Add(new MenuEntry("CPU Racers", true, () => (int)MenuGraphic.CPUOff + Convert.ToInt32(!options.HumanOnly), 2, 1,
                () => options.HumanOnly = !options.HumanOnly));

            MenuEntries.Add(new MenuEntry("Penalties", true,
                () => (int)MenuGraphic.PenaltiesOff + Convert.ToInt32(options.PenaltiesEnabled), 3, 0,
                () => options.PenaltiesEnabled = !options.PenaltiesEnabled));

            MenuEntries.Add(new MenuEntry("WTA", true,
                () => (int)MenuGraphic.WTAOff + Convert.ToInt32(options.WinnerTakesItAllEnabled), 3, 1,
                () => options.WinnerTakesItAllEnabled = !options.WinnerTakesItAllEnabled));
        }

        /// <summary>
        /// Maps the round count to a texture index, assuming MaxPartyRoundCount is a multiple of 5:
        /// 5 gives Rounds5, 10 gives Rounds10, 15 gives Rounds15.
        /// </summary>
        private int GetRoundsTexture()
        {
            // Integer division drops remainders: 7 rounds gives 7/5 = 1, which maps to Rounds5.
            GameOptions options = ScreenManager.colMan.options;
            //-1 is for my "clever" textures
            return (int)MenuGraphic.Rounds5 + (options.MaxPartyRoundCount / 5) - 1;
        }

        private void DoParty()
        {
            GameOptions options = ScreenManager.colMan.options;
            ScreenManager.MenuCrumbs.Add("-Party");
            // Party keeps whatever game type and round count were set before and only changes the
            // loop type; the next screen is pushed on top without exiting this one.
            ScreenManager.colMan.players.FillParty();
            options.GameLoopType = GameLoopType.Party;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        private void DoSeries()
        {
            GameOptions options = ScreenManager.colMan.options;
            ScreenManager.MenuCrumbs.Add("-Series");
            ScreenManager.colMan.players.FillParty();
            options.GameLoopType = GameLoopType.Series;
            options.GameType = GameType.Race;
            // Series always resets to races over five rounds, replacing any count chosen with the
            // Party Rounds entry.
            options.MaxPartyRoundCount = 5;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            // Going back clears the breadcrumb trail and resets the game state, and a new
            // player-select screen replaces this menu.
            ScreenManager.MenuCrumbs.Clear();
            ScreenManager.colMan.options.State = GameState.PlayerSelect;
            ScreenManager.AddScreen(new PlayerSelectScreen());
            ExitScreen();
        }
    }
}
