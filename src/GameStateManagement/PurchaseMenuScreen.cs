/*
 * Shows a popup offering to unlock more tracks, pausing the game and muting the Music category
 * while it is open. The constructor adds two entries, silences the music and sets IsPaused.
 * Choosing either entry or cancelling sets the music back to the volume saved in the options,
 * clears the pause and exits the screen. Only the first entry can open the marketplace, and only
 * in trial mode with the Guide closed, for a signed-in gamer who is allowed to purchase content.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using DrasaZo;

namespace GameStateManagement
{
    class PurchaseMenuScreen : MenuScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PurchaseMenuScreen()
        {
            GameOptions options = ScreenManager.colMan.options;
            MenuEntries.Add(new MenuEntry("Unlock another 10 awesome tracks for just $1"));
            MenuEntries.Add(new MenuEntry("No thanks your game isn't worth a $1"));
            // As a popup, the screen leaves the screens beneath it drawn, and Draw then darkens
            // them.
            IsPopup = true;

            // The mute set here lasts until OnSelectEntry or OnCancel restores the volume from the
            // options.
            ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music").SetVolume(0);
            ScreenManager.colMan.IsPaused = true;
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            base.OnSelectEntry(entryIndex);

            switch (entryIndex)
            {
                case 0:
                    // Any exception from the Guide or the gamer queries is caught and ignored, so
                    // the code after the switch still restores the music, unpauses and closes the
                    // screen.
                    try
                    {
                        if (ScreenManager.colMan.isTrial &&
                            !Guide.IsVisible)
                        {
                            Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer = null;
                            // Later matches overwrite earlier ones, so the chosen gamer is the
                            // last signed-in gamer whose privileges allow purchasing content.
                            foreach (SignedInGamer g in SignedInGamer.SignedInGamers)
                            {
                                if (g.Privileges.AllowPurchaseContent)
                                {
                                    signedInGamer = g;
                                }
                            }
                            // If no gamer may purchase, no marketplace opens, but the popup still
                            // closes below.
                            if (signedInGamer != null)
                            {
                                Guide.ShowMarketplace(signedInGamer.PlayerIndex);
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                    break;
                case 1:
                    break;
            }
            // This runs for both entries and restores the music to the options volume, undoing the
            // constructor's mute.
            Microsoft.Xna.Framework.Audio.AudioCategory cat = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
            cat.SetVolume(ScreenManager.colMan.options.MusicVolume);

            ScreenManager.colMan.IsPaused = false;
            ExitScreen();
        }

        /// <summary>
        /// Cancelling restores the music and the pause state the same way a selection does, then
        /// closes the screen.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();
            ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music").SetVolume(ScreenManager.colMan.options.MusicVolume);
            ScreenManager.colMan.IsPaused = false;
            ExitScreen();
        }

        /// <summary>
        /// Draws the trial image at the view centre, raised by half the controls texture's height
        /// and faded with the transition alpha, before the base class draws the menu entries.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // Cache local variables
            byte alpha = TransitionAlpha;
            float totalTime = (float)gameTime.TotalGameTime.TotalSeconds;

            // Begin sprite batch
            ScreenManager.SpriteBatch.Begin();

            // Draw trial texture
            ScreenManager.SpriteBatch.
                Draw(
                    ScreenManager.colMan.trialTex,
                    ScreenManager.colMan.ViewCenter -
                    new Vector2(
                        0,
                        ScreenManager.colMan.controlsTex.Height
                        / 2),
                        ColorExtensions.NewWithAlpha(Color.White, alpha));

            // End sprite batch
            ScreenManager.SpriteBatch.End();

            // Call base drawing
            base.Draw(gameTime);
        }
    }
}
