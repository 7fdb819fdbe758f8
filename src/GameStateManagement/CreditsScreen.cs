/*
 * Shows the credits as a timed sequence of fourteen image splashes over a starfield while credit
 * text scrolls up the screen. The first image loads on the calling thread and the rest on a
 * background thread that counts loaded images in _loadedSteps. Update moves timeIndex to the next
 * splash only when its time is due and its image is ready, and leaves the screen after the last
 * one. The splash texture callbacks read texs[timeIndex]. Any menu button after the first second,
 * or the end of the sequence, stops the loader and exits.
 */
#region Using Statements




using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DrasaZo;
using Microsoft.Xna.Framework;
#endregion

namespace GameStateManagement
{
    public class CreditsScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Count of images in texs loaded so far: 1 after the synchronous load, then raised by the
        /// loader thread. It is static, so all instances share it.
        /// </summary>
        private static int _loadedSteps = 0;

        ContentManager content;

        IEnumerable<Splash>[] splashes;

        
        /// <summary>
        /// Per-splash time limits, compared against tickCount in Update.
        /// </summary>
        float[] times = new float[splashCount];

        int timeIndex = 0;

        static string CreditText = "Credits\r\n-------\r\n\r\nDesign, programming, graphics, sound, weirdness\r\n\r\nSam Holloway\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\nLife coaching, support and play-testing\r\n\r\nRobin & Kit Holloway\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\nSpecial thanks\r\n\r\nMy family and friends\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\nAdditional thanks\r\n\r\nTafel Lager";

        float flashDelta = 0;

        bool introPlayed = false;

        Thread loadingThread;
        /// <summary>
        /// Set by Continue to make the loader thread stop before its next image; volatile so the
        /// loop sees the change.
        /// </summary>
        volatile bool stopLoading;

        const int splashCount = 14;

        Texture2D[] texs = new Texture2D[splashCount];

        static string[] CreditLines = CreditText.Split('\n');





        #endregion

        #region Properties




        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsScreen()
        {
            BackMode = BackgroundMode.Stars;


            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            ShowsLogo = false;


            float interval = 6f;

            for (int i = 0; i < times.Length; i++)
            {
                // With interval 6, times[0] is 6 and times[13] is 6 + 13 * 6 = 84.
                times[i] = interval + i * interval;
            }

            int xBounds = 300;
            int yBounds = 600;

            splashes = new Splash[splashCount][];

            for (int i = 0; i < splashCount; i++)
            {
                // Each step gets one splash that travels top to bottom over 6 seconds. Its texture
                // callback reads texs at timeIndex when called, not at i.
                splashes[i] = new Splash[]
                {
                    new Splash(false, interval,
                        new Vector2(xBounds, -yBounds), new Vector2(xBounds, yBounds),
                        Vector2.One, Vector2.One, 0, 0, Color.White, () => texs[timeIndex])
                };
            }


        }
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services);

            // Image 0 loads before the thread starts, so the first splash has a texture at once.
            texs[0] = content.Load<Texture2D>("Content/Credits/0");

            _loadedSteps = 1;

            

            ThreadStart threadStart = delegate
            {
                // Loads images 1 to 13 in order, checking stopLoading before each. Once stopped,
                // the remaining entries stay null.
                for (int i = 1; i < texs.Length && !stopLoading; i++)
                {
                    texs[i] = content.Load<Texture2D>("Content/Credits/" + i);

                    _loadedSteps++;
                }
            };

            loadingThread = new Thread(threadStart);
            loadingThread.Start();
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Only a full unload releases the content, including the images the loader thread has
            // loaded.
            if (unloadAllContent) content.Unload();
        }
        #endregion


        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (IsActive)
            {
                // tickCount and timeIndex are reset once, the first time the screen is active.
                if (!introPlayed)
                {
                    tickCount = 0;
                    timeIndex = 0;
                    introPlayed = true;
                }

                // Advances at most one step per frame, and only once the step time is reached and
                // the next step's texture has loaded (past the last step there is none to wait for).
                if (timeIndex < times.Length && (tickCount >= times[timeIndex] && _loadedSteps > Math.Min(timeIndex + 1, texs.Length - 1)))
                {
                    // E.g. at timeIndex 0 it waits for tickCount 6 and _loadedSteps 2. At
                    // timeIndex 13 it waits for 84 and all 14 images, and the resulting index 14
                    // ends the screen below.
                    timeIndex++;
                }

                if (timeIndex < splashes.Length)
                {
                    foreach (Splash s in splashes[timeIndex])
                    {
                        s.Update(deltaTime);
                    }
                }
                else
                {
                    // Past the last splash, the screen leaves through Continue, which also stops
                    // the loader.
                    Continue();
                }
            }

            // flashDelta counts down to zero and stays there.
            flashDelta -= deltaTime;


            if (flashDelta < 0)
            {
                flashDelta = 0;
            }
        }


        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Input is ignored until tickCount passes 1. After that, any start, pause, select or
            // cancel press ends the credits.
            if (tickCount > 1 && (input.StartGame || input.PauseGame || input.MenuSelect || input.MenuCancel))
            {
                Continue();
            }
        }

        private void Continue()
        {
            // The loader is only signalled, not waited for; it finishes the image in progress and
            // then stops.
            if (loadingThread != null)
            {
                stopLoading = true;
            }
            ExitScreen();
        }

        void LoadMainMenuScreen(object sender, EventArgs e)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            byte fade = TransitionAlpha;

            Color textureColour = Color.White.NewWithAlpha(fade);

            Viewport viewport = ScreenManager.colMan.device.Viewport;

            // The screen centre; splash positions are offsets from it, running from (300,
            // -600) to (300, 600).
            Vector2 screenCenter = new Vector2(viewport.Width / 2, viewport.Height / 2);

            SpriteBatch sb = ScreenManager.SpriteBatch;

            if (timeIndex < splashes.Length)
            {
                foreach (Splash s in splashes[timeIndex])
                {
                    if (s.IsMasked)
                    {
                        Effect maskedSpriteShader = ScreenManager.colMan.MaskedSpriteShader;

                        // Masked splashes get their own Immediate batch with the masked-sprite
                        // shader; plain ones use a default batch.
                        sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default,
                            RasterizerState.CullNone, maskedSpriteShader);

                        sb.Draw(s.Tex, screenCenter + s.Pos, null, s.Colour.NewWithAlpha(fade), s.Rot, s.Origin, s.Scale, SpriteEffects.None, 0);

                        sb.End();
                    }
                    else
                    {
                        sb.Begin();

                        sb.Draw(s.Tex, screenCenter + s.Pos, null, s.Colour.NewWithAlpha(fade), s.Rot, s.Origin, s.Scale, SpriteEffects.None, 0);

                        sb.End();
                    }

                    sb.Begin();

                    Color shadow = Color.Black.NewWithAlpha(fade);

                    // The splash's own text is drawn at a fixed screen point, with a black shadow
                    // 2 pixels down and right.
                    sb.DrawString(ScreenManager.Font, s.Text, new Vector2(202, 602), shadow);
                    sb.DrawString(ScreenManager.Font, s.Text, new Vector2(200, 600), textureColour);

                    // Credit lines start at the viewport bottom and rise 50 pixels per unit of
                    // tickCount, one FontSmall line spacing apart. E.g. at tickCount 4 the first
                    // line is 200 pixels above the bottom.
                    Vector2 pos = new Vector2(screenCenter.X, viewport.Height - tickCount * 50);


                    for (int i = 0; i < CreditLines.Length; ++i)
                    {
                        ScreenManager.DrawCentreAligned(CreditLines[i], new Vector2(pos.X, pos.Y + (ScreenManager.FontSmall.LineSpacing * i)), ScreenManager.FontSmall, sb, textureColour, shadow);
                    }

                    sb.End();
                }
            }
            base.Draw(gameTime);
        }

        private Texture2D CurrentTexture()
        {
            return texs[timeIndex];
        }
#endregion
    }
}
