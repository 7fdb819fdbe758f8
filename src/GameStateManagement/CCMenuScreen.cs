using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GameStateManagement;
using DrasaZo;

namespace GameStateManagement
{
	/// <summary>
	/// Menu screen for picking the race class, storing the choice in the shared options and then
	/// opening the next screen for the current game loop type.
	/// </summary>
	class CCMenuScreen : MenuScreen
	{
		#region Fields

		ContentManager content;
		static string[] _hints = { "Start here or the choas will consume you",
							 "Kart racing enthusiasts might have a chance",
							 "True Galdalor Kart masters need only apply" };
		static string[] ccStrings = { "-250cc", "-500cc", "-1000cc" };
		Texture2D[] trackGroups = new Texture2D[3];

		#endregion

		#region Initialization


		/// <summary>
		/// Constructor.
		/// </summary>
		public CCMenuScreen()
			: base()
		{
		
			// Create our menu entries.
			MenuEntries.Add(new MenuEntry("250cc", true, false, MenuGraphic.CC250, 0, 0,() => DoSelectEntry()));
			// The third argument comes from CCLocked with the class index, so 500cc and 1000cc can
			// show as locked while 250cc is passed false.
			MenuEntries.Add(new MenuEntry("500cc", true, ScreenManager.colMan.options.CCLocked(1), MenuGraphic.CC500, 1, 0,() => DoSelectEntry()));
			MenuEntries.Add(new MenuEntry("1000cc", true, ScreenManager.colMan.options.CCLocked(2), MenuGraphic.CC1000, 2, 0,() => DoSelectEntry()));
			MenuEntries.Add(new MenuEntry("Back", true, MenuGraphic.Back, 2, 1, () => OnCancel()));
			// The options' current class, cast to int, becomes the highlighted entry, so class
			// values 0 to 2 line up with the three class entries.
			selectedEntry = (int)ScreenManager.colMan.options.Class;
			
		}

		#endregion

		#region Load Graphics Content


		/// <summary>
		/// Load graphics content for the screen.
		/// </summary>
		public override void LoadGraphicsContent(bool loadAllContent)
		{
			// The content manager is created only on the first load, so later reloads reuse it.
			if(content == null)
				content = new ContentManager(ScreenManager.Game.Services);
			
			base.LoadGraphicsContent(loadAllContent);
		}


		#endregion

		#region Draw

		public override void  Draw(GameTime gameTime)
		{
 			 base.Draw(gameTime);
			 // The Back entry has index 3, which is past the three hints, so no hint is drawn
			 // while it is selected.
			 if (selectedEntry < _hints.Length)
			 {
				 Viewport vp = ScreenManager.colMan.device.Viewport;
				 int hStart = vp.Width/2 - 250;
				 int vStart = vp.Height / 2;
				 SpriteBatch s = ScreenManager.SpriteBatch;
				 s.Begin();
				 // The hint x position is the screen centre minus 250 plus 250 per index, so
				 // entries 0, 1 and 2 sit at the centre minus 250, the centre, and the centre plus
				 // 250.
				 s.DrawStringCentreAligned(ScreenManager.FontSmall, _hints[selectedEntry], new Vector2(hStart + selectedEntry * 250, vStart),1.0f,Color.White,Color.Black);
				 s.End();
			 }
		}
		#endregion

		#region Handle Input


		/// <summary>
		/// Event handler for when a cc menu entry is selected.
		/// </summary>
		protected void DoSelectEntry()
		{
			ScreenManager.colMan.options.Class = (CCClass)selectedEntry;
			// The crumb is indexed by the same selected entry as the stored class.
			ScreenManager.MenuCrumbs.Add(ccStrings[selectedEntry]);
			if (ScreenManager.colMan.options.GameLoopType == GameLoopType.Party)
			{
				this.ScreenManager.AddScreen(new ModeMenuScreen());
				// First throws if no MultiPlayerModeMenuScreen is on the stack.
				ScreenManager.GetScreens().OfType<MultiPlayerModeMenuScreen>().First().ExitScreen();
				ExitScreen();

			}
			else
				this.ScreenManager.AddScreen(new CupSelectMenuScreen());
		}

		protected override void  OnCancel()
		{
			 base.OnCancel();
			 // This removes a crumb when backing out of the screen.
			 ScreenManager.RemoveCrumb();
			 ExitScreen();
		}


		#endregion
	}
}
