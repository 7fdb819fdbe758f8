/*
 * Popup screen with half-second transitions that, while active, updates the wheels and results
 * table each frame and draws the results table faded by the transition alpha. The pause input
 * pushes a PauseMenuScreen, while start and menu select do nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using DrasaZo;

namespace GameStateManagement
{
    class PartyScreen : GameScreen
    {
        private ContentManager content;

        public PartyScreen()
        {
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            ShowsLogo = false;

            // Defaults the controlling player to the first party player, so InPartyPlayers needs
            // at least one entry at this point.
            if (ScreenManager.colMan.options.PlayerWithControl == null)
                ScreenManager.colMan.options.PlayerWithControl = ScreenManager.colMan.players.InPartyPlayers[0];
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive == true)
            {
                var colMan = ScreenManager.colMan;

                var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                colMan.wheels.Update(elapsed);

                colMan.resultsTable.Update(elapsed);


            }
            else // not active
            {
                // While another screen has focus during a party loop, the controlling player's
                // gamepad rumble is set to zero on each update if that player uses the XBox
                // control type.
                if (ScreenManager.colMan.options.GameLoopType == GameLoopType.Party)
                    if (ScreenManager.colMan.options.PlayerWithControl.controlType == ControlType.XBox)
                        GamePad.SetVibration(ScreenManager.colMan.options.PlayerWithControl.inputIndex, 0, 0);
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (input.StartGame || input.MenuSelect)
            {
            }
            else if (input.PauseGame)
            {
                ScreenManager.AddScreen(new PauseMenuScreen());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // TransitionAlpha rises and falls with the half-second transitions, fading the results
            // table in and out.
            byte fade = TransitionAlpha;

            Color colour = DrasaZo.ColorExtensions.NewWithAlpha(Color.White, fade);

            ScreenManager.colMan.resultsTable.Draw(this.ScreenManager.SpriteBatch, colour, ShadowColour);

            base.Draw(gameTime);
        }
    }
}
