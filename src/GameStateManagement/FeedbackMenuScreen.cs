/*
 * Shows a popup for writing feedback, with an email box and a message box above Send and Back
 * entries. Opening it pauses the game: it silences player sounds and vibration, stops rocket and
 * heat-seeker bullet sounds, mutes the Music category and sets IsPaused. Tab, Shift+Tab or a mouse
 * click chooses which box is active, and only the active box gets updates. Both Send and Back
 * close the screen through OnCancel, which restores sound, music volume and pause state and clears
 * DoFeedBack.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrasaZo;

namespace GameStateManagement
{
    internal class FeedbackMenuScreen : MenuScreen
    {
        /// <summary>
        /// Index 0 is the email box, which holds up to 50 characters; index 1 is the message box,
        /// which holds up to 256.
        /// </summary>
        private XNATextBox[] TextBoxes = new XNATextBox[2];
        /// <summary>
        /// Index of the one box that currently receives updates; exactly one box has IsActive set.
        /// </summary>
        private int ActiveTB = 0;

        public FeedbackMenuScreen()
            : base("")
        {
            MenuEntries.Add(new MenuEntry("Send", true, MenuGraphic.FeedbackButton, 3, 0, () => SendFeedback()));
            MenuEntries.Add(new MenuEntry("Back", true, MenuGraphic.Back, 3, 1, () => OnCancel()));
            
            Viewport viewport = ScreenManager.colMan.device.Viewport;
            
            // The boxes are centred horizontally and raised by OffSetY. On a 1280×720 viewport,
            // box 0 sits at (440, 170) and is 400×30. Box 1 sits at (440, 260) and is 400×300.
            int Width = 400;
            int Middle = Width / 2;
            int Height = 30;
            int CentreX = viewport.Width / 2;
            int CentreY = viewport.Height / 2;
            int OffSetY = 130;
            
            TextBoxes[0] = new XNATextBox(
                new Rectangle(
                CentreX - Middle,
                CentreY - Height * 2 - OffSetY,
                Width,
                Height),
                50, "Email address (optional)");

            TextBoxes[1] = new XNATextBox(
                new Rectangle(
                CentreX - Middle,
                CentreY + Height - OffSetY,
                Width,
                Height * 10),
                256, "Feedback message");

            TextBoxes[0].IsActive = true;

            // The email box starts active and prefilled with the stored default address.
            TextBoxes[0].Text = ScreenManager.DefaultEmail;

            IsPopup = true;

            foreach (PlayerObject p in ScreenManager.colMan.players.InGamePlayers)
            {
                p.PauseSoundAndVibration();
            }

            // Only Rocket and HeatSeeker bullets have their sound stopped. The cast assumes those
            // entries are BulletObject.
            foreach (BaseObject b in ScreenManager.colMan.bullets.objects.Where(b => (b != null && (b.subType == (int)BulletType.Rocket || b.subType == (int)BulletType.HeatSeeker))))
            {   
                BulletObject obj = b as BulletObject;
                obj.StopSound();
            }

            // Music is muted by setting its category volume to 0; OnCancel restores it from the
            // options.
            AudioCategory category = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
            category.SetVolume(0f);

            ScreenManager.colMan.IsPaused = true;
        }

        /// <summary>
        /// Closes the screen the same way Back does, restoring sound, music and pause state.
        /// </summary>
        private void SendFeedback()
        {
            OnCancel();
        }

        /// <summary>
        /// The previous keyboard state lets Tab act once per press instead of on every frame it is
        /// held.
        /// </summary>
        private KeyboardState _oldState = new KeyboardState();
        public override void HandleInput(InputState input)
        { 
            base.HandleInput(input);

            KeyboardState keybState = input.CurrentKeyboardState;
            if (keybState.IsKeyDown(Keys.Tab) && !_oldState.IsKeyDown(Keys.Tab))
            {
                TextBoxes[ActiveTB].IsActive = false;

                //Forward/Back one text box.
                if (keybState.IsKeyDown(Keys.LeftShift))
                {
                    ActiveTB--;
                    if (ActiveTB < 0)
                    {
                        ActiveTB = TextBoxes.Length - 1;
                    }
                }
                else
                {
                    ActiveTB++;
                    if (ActiveTB > TextBoxes.Length - 1)
                    {
                        ActiveTB = 0;
                    }
                }

                TextBoxes[ActiveTB].IsActive = true;
            }

            _oldState = keybState;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Only the active box is updated, so typing goes only to that box.
            TextBoxes[ActiveTB].Update();

            MouseState mouseState = Mouse.GetState();

            // Acts on the frame the left button goes down. A click inside a box that is not active
            // moves activity to it, and clicks outside both boxes change nothing.
            if (mouseState.LeftButton == ButtonState.Pressed && _oldMouseState.LeftButton == ButtonState.Released)
            {
                for (int j = 0; j < TextBoxes.Length; j++)
                {
                    if (TextBoxes[j].Rect.Contains(mouseState.X, mouseState.Y))
                    {
                        if (j != ActiveTB)
                        {
                            TextBoxes[ActiveTB].IsActive = false;

                            ActiveTB = j;

                            TextBoxes[ActiveTB].IsActive = true;
                        }
                    }
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        protected override void OnCancel()
        {
            base.OnCancel();

            // Player sounds are resumed only during a race or pre-race, and only for players who
            // have not finished.
            if (ScreenManager.colMan.options.State == GameState.Race || ScreenManager.colMan.options.State == GameState.PreRace)
            {
                //Resume things when you exit feedback.
                foreach (PlayerObject p in ScreenManager.colMan.players.InGamePlayers)
                {
                    if (p.state != GameState.Finished) p.ResumeSounds();
                }
            }

            AudioCategory category = ScreenManager.colMan.audioManager.audioEngine.GetCategory("Music");
            category.SetVolume(ScreenManager.colMan.options.MusicVolume);

            ScreenManager.colMan.IsPaused = false;

            // DoFeedBack is cleared after the screen has been asked to exit.
            ExitScreen();

            ScreenManager.DoFeedBack = false;
        }

        public override void Draw(GameTime gameTime)
        {
            // The back buffer fades to two-thirds of the transition alpha; at a full 255 that is
            // 170.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            byte transitionAlpha = TransitionAlpha;

            ScreenManager.SpriteBatch.Begin();

            Viewport vp = ScreenManager.colMan.device.Viewport;

            // The title is centred at the top edge of the title-safe area, drawn white with a
            // black outline and fading with the screen.
            Vector2 position = new Vector2(
                vp.TitleSafeArea.Center.X,
                vp.TitleSafeArea.Top);

            ScreenManager.SpriteBatch.DrawStringCentreAligned(
                    ScreenManager.Font,
                    "Submit Feedback",
                    position, 1,
                    Color.White.NewWithAlpha(transitionAlpha),
                    Color.Black.NewWithAlpha(transitionAlpha));

            foreach (XNATextBox tb in TextBoxes)
            {
                tb.Draw(ScreenManager.SpriteBatch, TransitionAlpha);
            }
            ScreenManager.SpriteBatch.End();
            // base.Draw runs after this SpriteBatch has ended, so the menu entries draw over the
            // title and boxes.
            base.Draw(gameTime);
        }
    }
}
