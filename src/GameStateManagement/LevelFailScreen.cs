/*
 * Pop-up menu with two entries. Restart resets the level and closes the pop-up. Quit opens a
 * confirmation message box. Accepting the box stops the options object, adds a background screen
 * and the main menu, and closes this screen. Cancelling just closes the pop-up.
 */
using System;
using Microsoft.Xna.Framework;


namespace GameStateManagement
{
    class LevelFailScreen : MenuScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelFailScreen()
        {
            MenuEntries.Add(new MenuEntry("Restart Level"));
            MenuEntries.Add(new MenuEntry("Quit Game"));
            IsPopup = true;
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            base.OnSelectEntry(entryIndex);

            // Case numbers follow the order the entries were added in the constructor.
            switch (entryIndex)
            {
                case 0:
                    ScreenManager.colMan.ResetLevel();
                    ExitScreen();
                    break;
                case 1:
                    MessageBoxScreen messageBox = new MessageBoxScreen("Quit to main menu?");
                    messageBox.Accepted += QuitMessageBoxAccepted;
                    ScreenManager.AddScreen(messageBox);
                    break;
            }
        }
        protected override void OnCancel()
        {
            base.OnCancel();
            ExitScreen();
        }
        /// <summary>
        /// Event handler for when the quit message box is accepted.
        /// </summary>
        private void QuitMessageBoxAccepted(object sender, EventArgs e)
        {
            // Stops the options object before the background and main menu screens are added.
            ScreenManager.colMan.options.Stop();
            ScreenManager.AddScreen(new BackgroundScreen());
            ScreenManager.AddScreen(new MainMenuScreen());
            ExitScreen();
        }
        public override void Draw(GameTime gameTime)
        {
            // Darkens the screens behind to two thirds of the transition alpha, then draws the
            // menu on top.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
        }
    }
}
