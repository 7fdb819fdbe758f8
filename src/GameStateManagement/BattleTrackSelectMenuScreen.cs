/*
 * Shows a menu of battle tracks, each entry with a preview texture, plus a Back entry. Entries
 * hold delegates so the textures, loaded after construction in LoadGraphicsContent, are read when
 * drawn. Choosing a track sets it as the current level and starts loading; cancelling returns to
 * the screen for the current game type.
 */
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameStateManagement
{
   class BattleTrackSelectMenuScreen : MenuScreen
    {
        private Texture2D[] levelTextures;

        public BattleTrackSelectMenuScreen() : base()
        {
            DrasaZo.Cup cup = ScreenManager.colMan.options.Tracks.BattleTracks;

            this.levelTextures = new Texture2D[cup.Tracks.Count];

            int index = 0;
            foreach (DrasaZo.Track track in cup.Tracks)
            {
                // A copy per iteration, so each lambda reads its own texture slot rather than the
                // final value of index.
                int entryIndex = index;
                MenuEntries.Add(new MenuEntry(track.Name, true, false, index, 0, () => this.levelTextures[entryIndex], () => this.DoBattle()));
                index++;

            }
            MenuEntries.Add(new MenuEntry("Back", true, DrasaZo.MenuGraphic.Back, 2, 1, () => OnCancel()));      
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            base.LoadGraphicsContent(loadAllContent);

            int index = 0;
            foreach (DrasaZo.Track track in ScreenManager.colMan.options.Tracks.BattleTracks.Tracks)
            {
                // Fills the slots in the same order as the entries built in the constructor, so
                // entry i shows track i.
                levelTextures[index] = this.ScreenManager.Content.Load<Texture2D>("Content\\BackGrounds\\" + track.FilePrefix + "Tex");
                index++;
            }

        }

        private void DoBattle()
        {
            DrasaZo.GameOptions gameOptions = ScreenManager.colMan.options;
            // selectedEntry indexes the track list directly, which works because the track entries
            // were added first at indices 0 to n-1, ahead of Back.
            gameOptions.CurrentLevel = gameOptions.Tracks.BattleTracks.Tracks[selectedEntry];
            ScreenManager.colMan.backGround.ResetSkids();
            LoadingScreen.Load(gameOptions.PreloadEvent, true, true);
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            DrasaZo.GameOptions gameOptions = ScreenManager.colMan.options;
            switch (gameOptions.GameType)
            {
                case DrasaZo.GameType.Race:
                    this.ScreenManager.AddScreen(new RaceTrackSelectMenuScreen());
                    break;

                case DrasaZo.GameType.Battle:
                case DrasaZo.GameType.TimeTrial:
                    this.ScreenManager.AddScreen(new ModeMenuScreen());
                    break;

            }

            ExitScreen();
        }

    }
}
