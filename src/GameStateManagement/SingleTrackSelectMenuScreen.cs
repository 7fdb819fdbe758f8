using Microsoft.Xna.Framework.Graphics;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// One picture entry per track of the chosen cup, plus Back; selecting a track loads it as
    /// the next event.
    /// </summary>
    class SingleTrackSelectMenuScreen : MenuScreen
    {
        private Texture2D[] levelTextures;

        public SingleTrackSelectMenuScreen()
        {
            Cup cup = ScreenManager.colMan.options.CurrentCup;

            levelTextures = new Texture2D[cup.Tracks.Count];

            int index = 0;
            foreach (Track track in cup.Tracks)
            {
                // A copy of the loop variable, so each lambda keeps its own index.
                int entryIndex = index;
                MenuEntries.Add(new MenuEntry(track.Name, true, false, index, 0, () => levelTextures[entryIndex], () => DoSelect()));
                index++;
            }
            MenuEntries.Add(new MenuEntry("Back", true, MenuGraphic.Back, cup.Tracks.Count - 1, 1, () => OnCancel()));
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            base.LoadGraphicsContent(loadAllContent);

            int index = 0;
            foreach (Track track in ScreenManager.colMan.options.CurrentCup.Tracks)
            {
                levelTextures[index] = ScreenManager.Content.Load<Texture2D>("Content\\BackGrounds\\" + track.FilePrefix + "Tex");
                index++;
            }
        }

        private void DoSelect()
        {
            GameOptions options = ScreenManager.colMan.options;
            // The track entries come first, in the cup's order, so the selected entry is the
            // track index.
            options.CurrentLevel = options.CurrentCup.Tracks[selectedEntry];
            ScreenManager.colMan.backGround.ResetSkids();
            LoadingScreen.Load(() => options.PreloadEvent(), () => options.StartEvent(), true, true);
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            ExitScreen();
        }
    }
}
