/*
 * Lists one menu entry per race cup plus a Back entry, and starts the chosen cup. Each cup entry
 * gets the award-lock result for its position and the current class. It reads its picture through
 * a delegate, so pictures that LoadGraphicsContent loads later by cup position appear without
 * rebuilding the entries. Picking a cup makes it the current cup: a series starts loading its
 * first level, and other modes open the single-track menu.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DrasaZo;

namespace GameStateManagement
{
    class CupSelectMenuScreen: MenuScreen
    {
		Texture2D[] levelTextures;

        public CupSelectMenuScreen()
        {
			List<Cup> cups = ScreenManager.colMan.options.Tracks.RaceCups;

			levelTextures = new Texture2D[cups.Count];
			
			int index = 0;
			foreach (Cup c in cups)
			{				
				// A per-iteration copy, so each picture delegate captures its own cup position
				// rather than the counter's final value.
				int cupIndex = index;
				MenuEntries.Add(new MenuEntry(c.Name, true, ScreenManager.colMan.options.AwardLocked(index, (int)ScreenManager.colMan.options.Class), index, 0, () => levelTextures[cupIndex], () => DoSelect()));
				index++;
			}
			
			MenuEntries.Add(new MenuEntry("Back", true, MenuGraphic.Back, cups.Count - 1, 1, () => OnCancel()));
		}
		
		public override void LoadGraphicsContent(bool loadAllContent)
        {
            base.LoadGraphicsContent(loadAllContent);
			
			int index = 0;
			foreach (Cup c in ScreenManager.colMan.options.Tracks.RaceCups)
			{
				levelTextures[index] = ScreenManager.Content.Load<Texture2D>("Content\\Menu\\Cup" + index);
				index++;
			}
		}
		
		public override void Draw(GameTime gameTime)
        {
			base.Draw(gameTime);
			
			
			if (selectedEntry >= 0 && selectedEntry < ScreenManager.colMan.options.Tracks.RaceCups.Count && ScreenManager.colMan.options.GameLoopType != GameLoopType.Party)
			{			
				SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
				spriteBatch.Begin();
				
				spriteBatch.End();
			}
		}

        void DoSelect()
        {
			GameOptions options = ScreenManager.colMan.options;
			// Cup entries are added first and in cup order, so the selected entry index is also
			// the cup's index.
			options.CurrentCup = options.Tracks.RaceCups[selectedEntry];
			
			if (options.GameLoopType == GameLoopType.Series)
			{
				options.SelectFirstLevel();
				LoadingScreen.Load(() => options.PreloadEvent(), () => options.StartEvent(), true, true, options.CurrentLevel.Name);
			}
			else
			{
				ScreenManager.AddScreen(new SingleTrackSelectMenuScreen());
			}
        }
		
		protected override void OnCancel()
        {
            base.OnCancel();
            // Cancelling drops the breadcrumb before the screen exits.
            ScreenManager.RemoveCrumb();
			ExitScreen();
        }

	}
}
