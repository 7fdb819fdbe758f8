using System;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        /// <summary>
        /// Shown with a trailing newline added, so the measured size includes an extra line for the
        /// "Ok / Cancel" prompt.
        /// </summary>
        string message;
        Texture2D gradientTexture;

        /// <summary>
        /// Event raised when the user accepts the message box.
        /// </summary>
        public event EventHandler<EventArgs> Accepted;

        /// <summary>
        /// Event raised when the user cancels the message box.
        /// </summary>
        public event EventHandler<EventArgs> Cancelled;


        /// <summary>
        /// Constructor; the "Ok / Cancel" prompt is drawn beneath the message.
        /// </summary>
        public MessageBoxScreen(string message)
        {
            // The extra line makes textSize one line taller. That reserves the row where the
            // prompt lands, because the prompt string itself starts with a newline.
            this.message = message + "\n";

            // Marked as a popup so the screens beneath keep drawing and are darkened in Draw.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                gradientTexture = ScreenManager.Content.Load<Texture2D>("Content\\Img\\gradient");
            }
        }
        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Accepted is raised before ExitScreen, so a handler can add its own screen (for
            // example a sign-in prompt) while this one closes.
            if (input.MenuSelect)
            {
                // Raise the accepted event, then exit the message box.
                if (Accepted != null)
                    Accepted(this, EventArgs.Empty);

                ExitScreen();
            }
            else if (input.MenuCancel)
            {
                // Raise the cancelled event, then exit the message box.
                OnCancel();
                
                if (Cancelled != null)
                    Cancelled(this, EventArgs.Empty);

                ExitScreen();
            }
        }


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha *2/ 3);

            // Center the message text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = ScreenManager.Font.MeasureString(message);
            Vector2 textPosition = (viewportSize - textSize) / 2;
            Vector2 ynTextSize = ScreenManager.Font.MeasureString("\nOk / Cancel");
            // Centres the prompt horizontally under the message. When both strings measure the
            // same height the Y offset is zero, and the prompt's leading newline drops it onto the
            // reserved line.
            Vector2 ynTextPosition = textPosition + ((textSize - ynTextSize) / 2);

            // Pads the backdrop 32 px left and right and 16 px top and bottom. A 300x60 text block
            // gives a 364x92 rectangle.
            Rectangle rect = new Rectangle((int)textPosition.X - 32, (int)textPosition.Y - 16, (int)textSize.X + 64, (int)textSize.Y + 32);
            // Fade the popup alpha during transitions.
            Color colour = Color.White.NewWithAlpha(TransitionAlpha);
            Color shadowColour = Color.Black.NewWithAlpha(TransitionAlpha);



        
            // Draw the message box text.

            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(gradientTexture, rect, colour);
            // The shadow is drawn 1 px down-right first so the main text is drawn over it.
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, message, textPosition + Vector2.One, shadowColour);
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, message, textPosition, colour);

            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, "\nOk / Cancel", ynTextPosition + Vector2.One, shadowColour);
            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, "\nOk / Cancel", ynTextPosition, colour);
            ScreenManager.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
