/*
 * Plays a timed intro: on its first active update it starts the intro music, then steps through
 * twenty groups of animated Splash sprites, each group replacing the last when tickCount reaches
 * the next threshold in times. The arrays times and splashes run in parallel, so timeIndex picks
 * both the next threshold and the group being updated and drawn. Each step also sets flashDelta,
 * which makes Draw lay a fading white flash over the screen. Once timeIndex passes the last group,
 * or the player presses start, pause, select or cancel after the first second, Continue adds the
 * main menu, may stack a sign-in prompt above it, and exits this screen.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DrasaZo;

namespace GameStateManagement
{
    public class IntroScreen : GameScreen
    {
        /// <summary>
        /// Created in LoadGraphicsContent only when still null, so a manager assigned from outside
        /// beforehand is kept.
        /// </summary>
        public ContentManager content;

        /// <summary>
        /// One group of splashes per entry of times, indexed by timeIndex; entry 0 is empty, so
        /// only the background shows until the first threshold of 0.75 seconds is reached.
        /// </summary>
        private IEnumerable<Splash>[] splashes;

        public IntroScreen()
        {
            BackMode = BackgroundMode.Streak;

            // Short fade in, slower fade out; Draw reads TransitionAlpha so splashes and text
            // follow these fades.
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            ShowsLogo = false;
            IsPopup = true;
            LomoEnabled = false;

            // Cumulative thresholds in seconds of tickCount, checked one at a time: crossing
            // times[i] moves timeIndex from i to i+1, so the last value, 65.3, moves it to 20,
            // which equals splashes.Length and ends the intro.
            times = new float[]
            {
                0.75f, //Logo in
                5.25f, //Logo out - kart in
                9.75f, //Kart out - f1 in
                18.375f, //F1 out - truck in
                20.625f, //Truck out - cart in
                22.875f, //Cart out - car in
                27.375f, //Car out - bike in
                29.625f, //Bike out - surf in
                31.875f, //Surf out - hover in
                36.375f, //Hover out - train in
                38.625f, //Train out - penny in
                40.875f, //Penny out - wind in
                45.375f, //Wind out - bumper in
                47.625f, //Bumper out - runner in
                49.875f, //Runner out - hang in
                54.375f, //Hang out - balloon in
                56.625f, //Balloon out - turtle in
                61.125f, //Turtle out - flash
                63.375f, //Flash out - code by
                65.3f, //Code by out - Continue
            };
            timeIndex = 0;

            flashDelta = 0.0f;

            introPlayed = false;

            // Scale value shared by the masked character entries below, except the one that passes
            // 1.5 directly.
            Vector2 maskedFromScale = new Vector2(2.0f);

            #region Intro
            // Textures are passed as lambdas, so the texture fields are read when a Splash asks
            // for them rather than now, while they are still null; the colour arguments, by
            // contrast, are evaluated here, so ScreenManager.colMan must already be reachable when
            // the constructor runs.
            splashes = new IEnumerable<Splash>[]{new Splash[0],
                new Splash[] {new Splash(false, 5.0f, new Vector2(-900, -400), new Vector2(900, -200), new Vector2(2, 2), new Vector2(2, 2), 0.0f, 0.0f, Color.White, () => galdalorTex)},
                new Splash[] {new Splash(false, 5.0f, new Vector2(900, 500), new Vector2(-900, 100), new Vector2(2, 2), new Vector2(2, 2), 0.0f, 0.0f, Color.White, () => kartTex)},
                new Splash[] {
                    new Splash(false, 8.50f, new Vector2(-100, -700), new Vector2(0, -150), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => galdalorTex),
                    new Splash(false, 8.50f, new Vector2(100, 700), new Vector2(0, 150), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => kartTex), //Hack - only because all Drift images are same size. easiest way to smooth scaling between.
                },
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 100), new Vector2(200, 200), maskedFromScale, new Vector2(2.1f), 0.0f, 0.0f, PooMath.mixedColours[0], () => ScreenManager.colMan.players.splashTexs[0], "Hazmat")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 100), new Vector2(200, 200), maskedFromScale, new Vector2(2.3f), 0.0f, 0.0f, PooMath.mixedColours[7], () => ScreenManager.colMan.players.splashTexs[1], "Peaches")},
                new Splash[] {new Splash(false, 5.0f, new Vector2(100, 0), new Vector2(300, 0), new Vector2(1.8f), new Vector2(1.2f), 0.0f, 0.0f, Color.White, () => f1Tex, "The Hornet")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 100), new Vector2(150, 100), maskedFromScale, new Vector2(2.6f), 0.0f, 0.0f, ScreenManager.colMan.players.galdalorColours[3], () => ScreenManager.colMan.players.splashTexs[3], "BrownBot")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 100), new Vector2(200, 200), maskedFromScale, new Vector2(2.4f), 0.0f, 0.0f, ScreenManager.colMan.players.galdalorColours[2], () => ScreenManager.colMan.players.splashTexs[2], "Helmut")},
                new Splash[] {new Splash(false, 5.0f, new Vector2(100, 0), new Vector2(300, 0), new Vector2(1.2f), new Vector2(1.8f), 0.0f, 0.0f, Color.White, () => truckTex, "Truckasaurus")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 0), new Vector2(200, 100), maskedFromScale, new Vector2(2.1f), 0.0f, 0.0f, PooMath.mixedColours[1], () => ScreenManager.colMan.players.splashTexs[4], "Berril")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 100), new Vector2(200, 200), maskedFromScale, new Vector2(2.2f), 0.0f, 0.0f, PooMath.mixedColours[5], () => ScreenManager.colMan.players.splashTexs[6], "The Captain")},
                new Splash[] {new Splash(false, 5.0f, new Vector2(100, 0), new Vector2(300, 0), new Vector2(1.2f), new Vector2(1.4f), 0.0f, 0.0f, Color.White, () => caddyTex, "The Caddy")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 0), new Vector2(250, 0), maskedFromScale, new Vector2(2.1f), 0.0f, 0.0f, PooMath.mixedColours[6], () => ScreenManager.colMan.players.splashTexs[5], "Joe")},
                new Splash[] {new Splash(true, 2.0f, new Vector2(100, 100), new Vector2(100, 100), new Vector2(1.5f), new Vector2(2.5f), 0.0f, 0.0f, PooMath.mixedColours[2], () => ScreenManager.colMan.players.splashTexs[7], "Afro Chimp")},
                new Splash[] {
                    new Splash(false, 5.0f, new Vector2(200, -700), new Vector2(200, 700), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => battleTex),
                    new Splash(false, 5.0f, new Vector2(-300, 500), new Vector2(-300, -500), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => raceTex), //Hack - only because all Drift images are same size. easiest way to smooth scaling between.
                    new Splash(false, 5.0f, new Vector2(-900, 200), new Vector2(900, 200), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => dragTex), //Another image, but same dimensions.
                },
                new Splash[] {new Splash(false, 2.0f, new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.25f, 0.25f), new Vector2(1.5f, 1.5f), 0.0f, 0.0f, Color.White, () => ScreenManager.colMan.scores.startTextures[2])},//3
                new Splash[] {new Splash(false, 2.0f, new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.25f, 0.25f), new Vector2(1.5f, 1.5f), 0.0f, 0.0f, Color.White, () => ScreenManager.colMan.scores.startTextures[1])},//2
                new Splash[] {new Splash(false, 2.0f, new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.25f, 0.25f), new Vector2(1.5f, 1.5f), 0.0f, 0.0f, Color.White, () => ScreenManager.colMan.scores.startTextures[0])},//1
                new Splash[] {
                    new Splash(false, 2.0f, new Vector2(0, -400), new Vector2(0, -150), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => galdalorTex),
                    new Splash(false, 2.0f, new Vector2(0, 400), new Vector2(0, 150), Vector2.One, Vector2.One, 0.0f, 0.0f, Color.White, () => kartTex), //Hack - only because all Drift images are same size. easiest way to smooth scaling between.
                },
            };
            #endregion
        }

        float[] times;
        /// <summary>
        /// Index of the next threshold in times and of the splash group shown; runs from 0 up to
        /// times.Length.
        /// </summary>
        int timeIndex;

        /// <summary>
        /// Strength of the white flash: set to 1 on each step and reduced by elapsed seconds in
        /// Update, so each flash fades over one second.
        /// </summary>
        float flashDelta;

        /// <summary>
        /// Guards the one-time music start and timer reset in Update.
        /// </summary>
        bool introPlayed;

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services);
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
        }

        private Texture2D flashTex;
        private Texture2D galdalorTex;
        private Texture2D kartTex;
        private Texture2D caddyTex;
        private Texture2D f1Tex;
        private Texture2D truckTex;
        private Texture2D battleTex;
        private Texture2D raceTex;
        private Texture2D dragTex;
        private Texture2D timeTrialTex;

        /// <summary>
        /// Kept so HandleInput can stop the intro music when the player skips.
        /// </summary>
        Cue musicCue;

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Base update runs first so IsActive and the transition state are current for the
            // checks below.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (IsActive)
            {
                if (!introPlayed) //Only do this the first time - not the title screen.
                {
                    musicCue = ScreenManager.colMan.audioManager.soundBank.GetCue("IntroMusic");
                    musicCue.Play();
                    tickCount = 0.0f;
                    timeIndex = 0; //Defensive as hell but hey
                    introPlayed = true;
                }

                // At most one step per frame, so if a long frame jumps past several thresholds the
                // following frames catch up one at a time. Example: with timeIndex 1 and tickCount
                // 5.3, 5.3 >= 5.25, so the kart group at index 2 takes over and a flash starts.
                if (timeIndex < times.Length && tickCount >= times[timeIndex]) //Only move to next section as time is reached.
                {
                    timeIndex++;
                    flashDelta = 1.0f; //Flash everytime we move.
                }

                // Past the last group the intro is done; while ScreenManager.IsLoading is set,
                // Continue is held back and retried on later frames.
                if (timeIndex < splashes.Length)
                {
                    foreach (Splash splash in splashes[timeIndex])
                        splash.Update(elapsedTime);
                }
                else if (!ScreenManager.IsLoading)
                {
                    Continue();
                }
            }

            // Runs even while the screen is inactive, so a flash keeps fading during transitions;
            // the clamp keeps Draw's greater-than-zero check false once it is spent.
            flashDelta -= elapsedTime;
            if (flashDelta < 0.0f)
                flashDelta = 0.0f;
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Skipping is refused while loading and during the first second of tickCount, so the
            // intro cannot be cut off at once.
            if (!ScreenManager.IsLoading && tickCount > 1.0f && (input.StartGame || input.PauseGame || input.MenuSelect || input.MenuCancel))
            {
                //Stop the music
                if (musicCue.IsPlaying)
                    musicCue.Stop(AudioStopOptions.AsAuthored);

                Continue();
                // The confirm sound plays after the intro cue has been stopped and the menu
                // queued.
                ScreenManager.colMan.audioManager.soundBank.PlayCue("MenuSelect");
            }
        }

        private void Continue()
        {
            // The menu goes on first, so that the sign-in question stays above it and takes the input.
            ScreenManager.AddScreen(new MainMenuScreen());
            // The sign-in prompt is considered only when storage is not bypassed and no connected
            // storage device is held; LookupProfileData returning true also suppresses it.
            if (!ScreenManager.colMan.options.BypassStorage && (ScreenManager.colMan.storageDevice == null || !ScreenManager.colMan.storageDevice.IsConnected)) //Try and find storage unless we've explicitly said no.
            {
                if (!ScreenManager.colMan.options.LookupProfileData())  //If there is no profile data... offer to sign in.
                {
                    MessageBoxScreen messageBox = new MessageBoxScreen("No profiles signed in, unable to save... would you like to sign in now?");

                    messageBox.Accepted += SignInMessageBoxAccepted;
                    messageBox.Cancelled += SignInMessageBoxCancelled;

                    ScreenManager.AddScreen(messageBox);
                }
            }
            
            // The menu and any prompt were added before this, so exiting leaves them on screen.
            ExitScreen();
        }

        private void SignInMessageBoxAccepted(object sender, EventArgs e)
        {
            // Opens the Guide sign-in with four panes and onlineOnly false, so local profiles can
            // sign in too.
            Guide.ShowSignIn(4, false);
        }

        private void SignInMessageBoxCancelled(object sender, EventArgs e)
        {
            // Declining sets BypassStorage, so any later Continue skips the storage check and the
            // prompt.
            ScreenManager.colMan.options.BypassStorage = true;
        }

        /// <summary>
        /// Adds the background first so the main menu, added second, sits above it.
        /// </summary>
        private void LoadMainMenuScreen(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new BackgroundScreen());
            ScreenManager.AddScreen(new MainMenuScreen());
        }

        public override void Draw(GameTime gameTime)
        {
            // One alpha for every splash, name and shadow, taken from the screen transition.
            byte alpha = TransitionAlpha;
            Color white = Color.White.NewWithAlpha(alpha);

            Viewport viewport = ScreenManager.colMan.device.Viewport;
            // Splash positions are offsets from this centre, so an offset of (0, -150) draws 150
            // pixels above the middle of the viewport.
            Vector2 screenCenter = new Vector2(viewport.Width / 2, viewport.Height / 2);
            
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            
            if (timeIndex < splashes.Length)
            {
                //Draw all splashes.
                foreach (Splash splash in splashes[timeIndex])
                {
                    // A masked splash gets its own Immediate-mode batch so the mask shader is
                    // applied as it is drawn; unmasked ones use a default batch.
                    if (splash.IsMasked)
                    {
                        Effect softBorder = ScreenManager.colMan.MaskedSpriteShader;

                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                                          SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone,
                                          softBorder);
                        spriteBatch.Draw(splash.Tex, screenCenter+splash.Pos,
                            null, splash.Colour.NewWithAlpha(alpha), splash.Rot,
                            splash.Origin, splash.Scale, SpriteEffects.None, 0);
                        spriteBatch.End();
                    }
                    else
                    {
                        spriteBatch.Begin();

                        spriteBatch.Draw(splash.Tex, screenCenter + splash.Pos,
                                null, splash.Colour.NewWithAlpha(alpha), splash.Rot,
                                splash.Origin, splash.Scale, SpriteEffects.None, 0);
                        spriteBatch.End();
                    }

                    // Draw the text.
                    spriteBatch.Begin();
                    // Drop shadow: the black copy is drawn 2 pixels right and down before the
                    // white copy, at fixed pixel positions not tied to screenCenter.
                    spriteBatch.DrawString(ScreenManager.Font, splash.Text,
                           new Vector2(202, 602),
                           Color.Black.NewWithAlpha(alpha));
                    spriteBatch.DrawString(ScreenManager.Font, splash.Text,
                        new Vector2(200, 600),
                        white);
                    spriteBatch.End();
                }
            }

            spriteBatch.Begin();

            // The flash covers the whole viewport with alpha taken from flashDelta, fully opaque
            // at 1 and gone after one second; it is left out once the screen is exiting.
            if (flashDelta > 0.0f && !IsExiting)
            {
                spriteBatch.Draw(flashTex, new Rectangle(0, 0, viewport.Width, viewport.Height),
                    Color.White.NewWithAlpha(flashDelta));
            }

            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
