/*
 * Menu with four entries: a random track, a track chosen through CupSelectMenuScreen, a lap-count
 * toggle and Back. Each entry carries its action as a delegate. Both track choices set the Party
 * game loop first.
 */
using Microsoft.Xna.Framework;


namespace GameStateManagement
{
    class RaceTrackSelectMenuScreen : MenuScreen
    {
        public RaceTrackSelectMenuScreen() 
        {
            MenuEntries.Add(new MenuEntry("Random Track", true, DrasaZo.MenuGraphic.Random, 0, 0, () => DoRandom()));
            MenuEntries.Add(new MenuEntry("Select Track", true, DrasaZo.MenuGraphic.RaceSeries, 1, 0, () => DoSelectTrack()));
            // The graphic is a delegate, so the icon follows the lap count after each
            // CycleLapCount.
            MenuEntries.Add(new MenuEntry("Laps", true, () => GameStateManagement.ScreenManager.colMan.options.GetLapsTexture(), 0, 1, () => GameStateManagement.ScreenManager.colMan.options.CycleLapCount()));
            MenuEntries.Add(new MenuEntry("Back", true, DrasaZo.MenuGraphic.Back, 1, 1, () => OnCancel()));
           
        }
        void DoSelectTrack()
        {
            DrasaZo.GameOptions options = GameStateManagement.ScreenManager.colMan.options;
            options.GameLoopType = DrasaZo.GameLoopType.Party;
            this.ScreenManager.AddScreen(new CupSelectMenuScreen());
        }
        void DoRandom()
        {
            DrasaZo.GameOptions options = GameStateManagement.ScreenManager.colMan.options;

            options.GameLoopType = DrasaZo.GameLoopType.Party;
            // Track and first level are chosen before LoadingScreen runs PreloadEvent and then
            // StartEvent. The menu then exits so it is not left under the race.
            options.SelectRandomRaceTrack();
            options.SelectFirstLevel();
            LoadingScreen.Load(() => options.PreloadEvent(), () => options.StartEvent(), true, true);
            ExitScreen();
            

        }
       
       

        protected override void OnCancel()
        {
            base.OnCancel();

            // Back opens a new ModeMenuScreen, sets ignoreInput and closes this menu.
            this.ScreenManager.AddScreen(new ModeMenuScreen());
            this.ignoreInput = true;
            ExitScreen();
        }

    }
}
