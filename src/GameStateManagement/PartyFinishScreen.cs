/*
 * Shows the end-of-party podium as a popup over a star background. The constructor ranks the party
 * players and hands them to the dancing characters. LoadGraphicsContent stops the menu music and
 * starts a cheering cue. Update animates the dancers, and Draw fades them in and out with the
 * screen. A confirm press returns to player select: it records a single human's Series award,
 * opens the background and main menu screens, stops the cheering and exits.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrasaZo;

namespace GameStateManagement
{
    internal class PartyFinishScreen : GameScreen
    {
        private ContentManager content;
        private Cue cheering;

        public PartyFinishScreen()
        {
            IsPopup = true;
            BackMode = BackgroundMode.Stars;

            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Players are ranked by CompPosition, or by lapPosition when WinnerTakesItAll is set;
            // the array order is the order SetPlayers receives.
            PlayerObject[] playerArray = ScreenManager.colMan.players.InPartyPlayers.OrderBy(p => p.stats.CompPosition).ToArray();

            if (ScreenManager.colMan.options.WinnerTakesItAll)
            {
                playerArray = ScreenManager.colMan.players.InPartyPlayers.OrderBy(p => p.lapPosition).ToArray();
            }

            ScreenManager.colMan.DancingGaldalors.SetPlayers(playerArray, true);
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The content manager is created once and reused across later loads.
            if (content == null) content = new ContentManager(ScreenManager.Game.Services);

            ScreenManager.colMan.audioManager.StopMenuMusic();
            
            cheering = ScreenManager.colMan.audioManager.soundBank.GetCue("PodiumComp");
            cheering.Play();
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Content is released only when everything is unloaded.
            if (unloadAllContent) content.Unload();
        }

        private FireWorks fWorks = new FireWorks();
        private PodiumAwards Awards = new PodiumAwards();

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The dancers animate only while this screen is active.
            if (IsActive)
            {
                float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

                ScreenManager.colMan.DancingGaldalors.Update(deltaTime);
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Input counts only once tickCount exceeds 1. Start, pause or menu select then all
            // confirm.
            if (tickCount > 1 && (input.StartGame || input.PauseGame || input.MenuSelect))
            {
                // The award is recorded only with exactly one human in a Series game. The stored
                // award for the current class is replaced only when the new one compares higher,
                // and defaults are saved in both cases.
                if (ScreenManager.colMan.players.InPartyHumanPlayers.Length == 1 &&
                    ScreenManager.colMan.options.GameLoopType == GameLoopType.Series)
                {
                    Award award =
                        ScreenManager.colMan.players.InPartyHumanPlayers[0].stats.CurrentAward;
                    Cup cup = ScreenManager.colMan.options.CurrentCup;
                    if (award >
                        cup.Awards[(int) ScreenManager.colMan.options.Class])
                    {
                        cup.Awards[(int) ScreenManager.colMan.options.Class] = award;
                    }
                    ScreenManager.colMan.options.SaveDefaults();
                }
                // The state is set to player select before the background and main menu screens
                // are added on top.
                ScreenManager.colMan.options.State = GameState.PlayerSelect;
                ScreenManager.AddScreen(new BackgroundScreen());
                ScreenManager.AddScreen(new MainMenuScreen());

                cheering.Stop(AudioStopOptions.Immediate);

                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            byte transitionAlpha = TransitionAlpha;

            // White tinted by the transition alpha makes the dancers fade in and out with the
            // screen.
            Color col = Color.White.NewWithAlpha(transitionAlpha);

            ScreenManager.colMan.DancingGaldalors.Draw(ScreenManager.SpriteBatch, col);
            base.Draw(gameTime);
        }
    }
}
