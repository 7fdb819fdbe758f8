/*
 * Runs the options menu: music and SFX volume, overscan width and height, clearing awards, and
 * saving. HandleInput first lets the base menu run, then applies left and right presses to the
 * selected setting row, changing the shared options and the static CollectionManager safe margins
 * directly. Volume changes go to the audio categories at once. Draw shows knobs on a slider image
 * and, for the overscan rows, arrows at the current margins. Leaving by the save entry or by
 * cancel rebuilds the viewports and saves the options.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using DrasaZo;



namespace GameStateManagement
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Pixels added to or removed from a safe margin per left or right press.
        /// </summary>
        private const int overscanInc = 5;

        ContentManager content;
        Texture2D volumeBack;
        Texture2D volumeKnob;

        Texture2D overscanArrow;

        /// <summary>
        /// These are null until LoadGraphicsContent runs, and the volume handlers use them.
        /// </summary>
        AudioCategory musicSounds;
        AudioCategory sfxSounds;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenuScreen() : base()
        {
            // Create our menu entries.
            MenuEntries.Add(new MenuEntry("Music Volume"));
            // Entry order fixes the indices used elsewhere: 0 music, 1 SFX, 3 and 4 overscan, 6
            // clear awards, 8 save. The blank entries at 2, 5 and 7 are created with false.
            MenuEntries.Add(new MenuEntry("SFX Volume"));
            MenuEntries.Add(new MenuEntry("", false));
            MenuEntries.Add(new MenuEntry("Set Overscan Width"));
            MenuEntries.Add(new MenuEntry("Set Overscan Height"));
            MenuEntries.Add(new MenuEntry("", false));
            MenuEntries.Add(new MenuEntry("Clear Awards"));
            MenuEntries.Add(new MenuEntry("", false));
            MenuEntries.Add(new MenuEntry("Save and Return"));

            IsPopup = false;
            ShowsLogo = false;
        }


        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services);
            volumeBack = content.Load<Texture2D>("Content/Img/VolumeBack");
            volumeKnob = content.Load<Texture2D>("Content/Img/VolumeKnob");
            overscanArrow = content.Load<Texture2D>("Content/Img/OverscanArrow");

            // Music volume drives the "Music" category and SFX volume drives "Default".
            musicSounds = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
            sfxSounds = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Default");

        }

        protected override void OnSelectEntry(int entryIndex)
        {
            base.OnSelectEntry(entryIndex);

            // These index checks must match the entry order set in the constructor.
            if (entryIndex == 6)
            {
                ScreenManager.colMan.options.ClearAwards();
            }

            if (entryIndex == 8)
            {
                // Viewports are rebuilt from the current margins before saving, and then the
                // screen closes.
                ScreenManager.colMan.SetViewports();
                ScreenManager.colMan.options.SaveDefaults();
                ExitScreen();
            }
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            // Cancelling saves too, and rebuilds the viewports as the save entry does, so volume
            // and overscan changes are kept whichever way the screen is left.
            ScreenManager.colMan.SetViewports();
            ScreenManager.colMan.options.SaveDefaults();
            ExitScreen();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Only rows 0, 1, 3 and 4 react to left and right. selectedEntry is read after
            // base.HandleInput has run.
            if (selectedEntry == 0)
            {
                AdjustMusicVolume(input);
            }
            else if (selectedEntry == 1)
            {
                AdjustSFXVolume(input);
            }
            else if (selectedEntry == 3)
            {
                AdjustOverscanX(input);
            }
            else if (selectedEntry == 4)
            {
                AdjustOverscanY(input);
            }
        }

        void AdjustMusicVolume(InputState input)
        {
            if (input.MenuRight)
            {
                // Each press moves the volume by 0.1 within 0 to 2 and applies it at once. E.g.
                // from 1.95 a right press gives 2.0, not 2.05.
                ScreenManager.colMan.options.MusicVolume =
                        MathHelper.Clamp(ScreenManager.colMan.options.MusicVolume + 0.1f, 0.0f, 2.0f);
                musicSounds.SetVolume(ScreenManager.colMan.options.MusicVolume);
            }

            if (input.MenuLeft)
            {
                ScreenManager.colMan.options.MusicVolume =
                        MathHelper.Clamp(ScreenManager.colMan.options.MusicVolume - 0.1f, 0.0f, 2.0f);
                musicSounds.SetVolume(ScreenManager.colMan.options.MusicVolume);
            }

        }

        void AdjustSFXVolume(InputState input)
        {
            if (input.MenuRight)
            {
                // Same step and range as music, followed by the Bump cue after each change.
                ScreenManager.colMan.options.SFXVolume =
                        MathHelper.Clamp(ScreenManager.colMan.options.SFXVolume + 0.1f, 0.0f, 2.0f);
                sfxSounds.SetVolume(ScreenManager.colMan.options.SFXVolume);
                ScreenManager.colMan.audioManager.soundBank.PlayCue("Bump");
            }

            if (input.MenuLeft)
            {
                ScreenManager.colMan.options.SFXVolume =
                        MathHelper.Clamp(ScreenManager.colMan.options.SFXVolume - 0.1f, 0.0f, 2.0f);
                sfxSounds.SetVolume(ScreenManager.colMan.options.SFXVolume);
                ScreenManager.colMan.audioManager.soundBank.PlayCue("Bump");
            }
        }

        void AdjustOverscanX(InputState input)
        {
            // Right and left are both checked, so pressing both in one frame leaves the margin
            // unchanged.
            if (input.MenuRight)
            {
                CollectionManager.safeX += overscanInc;
            }
            if (input.MenuLeft)
            {
                CollectionManager.safeX -= overscanInc;
            }

            // E.g. 198 + 5 = 203 becomes 200.
            ClampOverscan();
        }

        void AdjustOverscanY(InputState input)
        {
            if (input.MenuRight)
            {
                CollectionManager.safeY += overscanInc;
            }
            if (input.MenuLeft)
            {
                CollectionManager.safeY -= overscanInc;
            }

            ClampOverscan();
        }

        /// <summary>
        /// Keeps safeX and safeY each within 0 to 200 pixels. Both overscan handlers call it, so
        /// either one clamps both margins.
        /// </summary>
        void ClampOverscan()
        {
            if (CollectionManager.safeX > 200)
            {
                CollectionManager.safeX = 200;
            }
            if (CollectionManager.safeX < 0)
            {
                CollectionManager.safeX = 0;
            }
            if (CollectionManager.safeY > 200)
            {
                CollectionManager.safeY = 200;
            }
            if (CollectionManager.safeY < 0)
            {
                CollectionManager.safeY = 0;
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws the options screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            byte fade = TransitionAlpha;

            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();

            Vector2 volumeBackPos = new Vector2(372, 131);
            // Knob X is 428 plus 100 pixels per volume unit, so 0 puts it at 428 and the maximum 2
            // at 628. The music knob sits at Y 144 and the SFX knob at 180, below the slider's top
            // at 131.
            Vector2 musicKnobPos = new Vector2(372 + 56 + ScreenManager.colMan.options.MusicVolume  * 100, 131 + 13);
            Vector2 sfxKnobPos = new Vector2(372 + 56 + ScreenManager.colMan.options.SFXVolume * 100, 131 + 49);

            Color textureColour = Color.White.NewWithAlpha(fade);
            Color selectedColour = Color.Yellow.NewWithAlpha(fade);

            sb.Draw(volumeBack, volumeBackPos, textureColour);

            sb.Draw(volumeKnob, musicKnobPos, selectedEntry == 0 ? selectedColour : textureColour);
            sb.Draw(volumeKnob, sfxKnobPos, selectedEntry == 1 ? selectedColour : textureColour);

            Viewport viewport = ScreenManager.colMan.device.Viewport;

            int centreX = viewport.Width / 2;
            // Vertical centre for the side arrows, allowing for the arrow's height.
            int midHeight = (viewport.Height - overscanArrow.Height) / 2;

            Vector2 leftArrowPos = new Vector2(CollectionManager.safeX, midHeight);
            // The right arrow's right edge sits safeX pixels from the viewport's right side; the
            // left arrow is drawn flipped.
            Vector2 rightArrowPos = new Vector2(viewport.Width - CollectionManager.safeX - overscanArrow.Width, midHeight);
            Vector2 topArrowPos = new Vector2(centreX, CollectionManager.safeY);
            // The vertical arrows are rotated 90 degrees about their top-left corner, so their
            // on-screen height is the texture width. This places the bottom arrow's lower end
            // safeY pixels above the viewport bottom.
            Vector2 bottomArrowPos = new Vector2(centreX, viewport.Height - CollectionManager.safeY - overscanArrow.Width);

            // Arrows appear only while an overscan row is selected, marking the margin that row
            // edits.
            if (selectedEntry == 3)
            {
                sb.Draw(overscanArrow, leftArrowPos, null, textureColour, 0f,
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0);
                sb.Draw(overscanArrow, rightArrowPos, null, textureColour, 0f,
                        Vector2.Zero, 1f, SpriteEffects.None, 0);
            }
            if (selectedEntry == 4)
            {
                sb.Draw(overscanArrow, topArrowPos, null, textureColour, MathHelper.ToRadians(90),
                        Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 0);
                sb.Draw(overscanArrow, bottomArrowPos, null, textureColour, MathHelper.ToRadians(90),
                        Vector2.Zero, 1f, SpriteEffects.None, 0);
            }



            sb.End();

            base.Draw(gameTime);
        }
        #endregion
    }
}
