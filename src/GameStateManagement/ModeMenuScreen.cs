/*
 * Lets the player pick one of four game modes; each entry's action writes GameType into the shared
 * options and opens the next screen. Race opens race track selection, while Battle and Infection
 * share the battle track selection screen. Drag skips track selection: it takes the first drag
 * track, starts loading through the loading screen and closes this menu. Cancelling brings up the
 * pause menu.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;
using DrasaZo;
#endregion

namespace GameStateManagement
{
    /// <summary>
    /// Lets the player choose the game mode.
    /// </summary>
    class ModeMenuScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public ModeMenuScreen()
        {
            // Create our menu entries.
            MenuEntries.Add(new MenuEntry("Race", true, MenuGraphic.RaceSeries, 0, 0, () => DoRace()));
            MenuEntries.Add(new MenuEntry("Battle", true, MenuGraphic.Battle, 1, 0, () => DoBattle()));
            MenuEntries.Add(new MenuEntry("Drag", true, MenuGraphic.Drag, 2, 0, () => DoDrag()));
            MenuEntries.Add(new MenuEntry("Infection", true, MenuGraphic.Infected, 3, 0, () => DoInfected()));
        }

        #endregion

        #region Handle Input


        void DoDrag()
        {
            GameOptions options;

            options = ScreenManager.colMan.options;
            // GameType is cast from the selected index, so Drag must stay in the position whose
            // index equals the drag GameType value.
            options.GameType = (GameType)this.selectedEntry;

            // Drag always starts on the first drag track before SelectFirstLevel runs.
            options.CurrentLevel = options.Tracks.DragTracks.Tracks[0];
            options.SelectFirstLevel();

            // The loading screen runs PreloadEvent and then StartEvent.
            LoadingScreen.Load(() => options.PreloadEvent(), () => options.StartEvent(), true, true);
            
            this.ExitScreen();
        }

        void DoBattle()
        {

            ScreenManager.colMan.options.GameType = GameType.Battle;

            this.ScreenManager.AddScreen(new BattleTrackSelectMenuScreen());
        }

        void DoInfected()
        {
            ScreenManager.colMan.options.GameType = GameType.Infection;

            ScreenManager.AddScreen(new BattleTrackSelectMenuScreen());
        }

        void DoRace()
        {
            ScreenManager.colMan.options.GameType = GameType.Race;

            ScreenManager.AddScreen(new RaceTrackSelectMenuScreen());

        }




        /// <summary>
        /// When the user cancels this menu, bring up the pause menu.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();
            // The pause menu is added after the base cancel handling has run.
            ScreenManager.AddScreen(new PauseMenuScreen());
        }




        #endregion
    }
}
