using System;
using DrasaZo;

namespace GameStateManagement
{
    internal class MultiPlayerModeMenuScreen : MenuScreen
    {
        public MultiPlayerModeMenuScreen()
        {
            // options is read once here, so the lambdas below that use it change this same
            // instance rather than reading ScreenManager.colMan.options again.
            GameOptions options = ScreenManager.colMan.options;

            ScreenManager.MenuCrums.Add("Muliplayer");

            MenuEntries.Add(new MenuEntry("Race Series", true, (DrasaZo.MenuGraphic)5, 0, 0, (Action)(() => DoSeries())));
            MenuEntries.Add(new MenuEntry("Party", true, (DrasaZo.MenuGraphic)21, 0, 1, (Action)(() => DoParty())));

            MenuEntries.Add(new MenuEntry("Laps", true, (Func<int>)(() => ScreenManager.colMan.options.GetLapsTexture()), 1, 0, (Action)(() => ScreenManager.colMan.options.CycleLapCount())));
            MenuEntries.Add(new MenuEntry("Party Rounds", true, (Func<int>)(() => GetRoundsTexture()), 1, 1, (Action)(() => ScreenManager.colMan.options.CyclePartyRoundCount())));
            MenuEntries.Add(new MenuEntry("Items", true, (Func<int>)(() => ScreenManager.colMan.options.GetItemTexture()), 2, 0, (Action)(() => ScreenManager.colMan.options.CycleItemMode())));

            // Texture index 26 when HumanOnly is true and 27 when CPU racers are on; Penalties and
            // WTA below use 28/29 and 30/31 the same way.
            MenuEntries.Add(new MenuEntry("CPU Racers", true, (Func<int>)(() => 26 + Convert.ToInt32(!options.HumanOnly)), 2, 1,
                (Action)(() => options.HumanOnly = !options.HumanOnly)));

            MenuEntries.Add(new MenuEntry("Penalties", true,
                (Func<int>)(() => 28 + Convert.ToInt32(options.PenaltiesEnabled)), 3, 0,
                (Action)(() => options.PenaltiesEnabled = !options.PenaltiesEnabled)));

            MenuEntries.Add(new MenuEntry("WTA", true,
                (Func<int>)(() => 30 + Convert.ToInt32(options.WinnerTakesItAllEnabled)), 3, 1,
                (Action)(() => options.WinnerTakesItAllEnabled = !options.WinnerTakesItAllEnabled)));
        }

        /// <summary>
        /// Maps the round count to a texture index, assuming MaxPartyRoundCount is a multiple of 5:
        /// 5 gives 22, 10 gives 23, 15 gives 24.
        /// </summary>
        private int GetRoundsTexture()
        {
            GameOptions options = ScreenManager.colMan.options;
            int iRound = 22 + (options.MaxPartyRoundCount / 5) - 1;
            //-1 is for my "clever" textures
            return iRound;
        }

        private void DoParty()
        {
            GameOptions options = ScreenManager.colMan.options;
            ScreenManager.MenuCrums.Add("-Party");
            ScreenManager.colMan.players.FillParty();
            options.GameLoopType = GameLoopType.Party;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        private void DoSeries()
        {
            GameOptions options = ScreenManager.colMan.options;
            ScreenManager.MenuCrums.Add("-Series");
            ScreenManager.colMan.players.FillParty();
            options.GameLoopType = GameLoopType.Series;
            options.GameType = GameType.Race;
            // Series always runs 5 races, whatever party round count was chosen before.
            options.MaxPartyRoundCount = 5;
            ScreenManager.AddScreen(new CCMenuScreen());
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            // The breadcrumb trail is cleared because going back restarts the menus from player
            // select.
            ScreenManager.MenuCrums.Clear();
            ScreenManager.colMan.options.State = GameState.PlayerSelect;
            ScreenManager.AddScreen(new PlayerSelectScreen());
            ExitScreen();
        }
    }
}
