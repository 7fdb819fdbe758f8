/*
 * Draws the backdrop shared by menu screens and animates it to match whichever screen is on top of
 * the ScreenManager stack. Each Update reads that screen's ShowsLogo and BackMode, slides the
 * title in or out, fades and scrolls the Checker or Galdalors tiles, and moves a fixed particle
 * pool. NewParticle respawns each particle that leaves the viewport according to the current mode,
 * so the pool changes from streaks to stars one particle at a time. Draw then layers the
 * background, the tiles or particles, the title and the breadcrumbs in one SpriteBatch pass.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DrasaZo;

namespace GameStateManagement
{
    /// <summary>
    /// The simpler screens of the game are designed to look as though
    /// they are lying on top of a background. This is the background:
    /// scrolling tiles, streaks or falling stars, the title logo and the
    /// menu breadcrumbs. The look follows the screen on top of the stack.
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        const int streakCount = 200;
    
        public ContentManager content;
        Texture2D backgroundTexture;
        Texture2D streakTexture;
        Texture2D checkerTexture;
        Texture2D starTexture;
        Texture2D galdalorTexture;
        Texture2D titleTexture;
        Random rand;

        /// <summary>
        /// Vertical position of the title. Update moves it at 500 pixels per second between -300,
        /// off the top, and 50, so sliding fully in takes 0.7 seconds.
        /// </summary>
        float logoY = -300;
        float offX = 0, offY = 0;
        /// <summary>
        /// Update keeps both scroll offsets between 1 and the texture width, so the tiling in Draw
        /// shifts by less than one tile and wraps seamlessly.
        /// </summary>
        int checkerScroll = 0;
        int galdalorScroll = 0;
        ScreenParticle[] Particles = new ScreenParticle[streakCount];
        /// <summary>
        /// Both tints start transparent. Update changes their alpha one step per call and copies it
        /// into R, G and B.
        /// </summary>
        Color checkerColor = new Color(new Vector4(0, 0, 0, 0));
        Color galdalorColor = new Color(new Vector4(0, 0, 0, 0));
        BackgroundMode mode = BackgroundMode.Galdalors;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            rand = new Random();
            // Particles start as streaks spread up to 1300 pixels left of the screen, so they
            // enter at staggered times.
            for (int i = 0; i < streakCount; i++)
            {
                Particles[i] = new ScreenParticle(
                    new Vector2(-rand.Next(1300), rand.Next(1000)),
                    BackgroundMode.Streak);
            }
        }

        /// <summary>
        /// Loads graphics content for this screen, using a local ContentManager.
        /// </summary>
        public override void LoadGraphicsContent(bool loadAllContent)
        {
            if (loadAllContent)
            {
                // The ContentManager is created once and reused if content is loaded again.
                if (content == null)
                    content = new ContentManager(
                        ScreenManager.Game.Services);

                backgroundTexture = content.Load<Texture2D>("Content\\Img\\background");
                titleTexture = content.Load<Texture2D>("Content\\Img\\Title");
                streakTexture = content.Load<Texture2D>("Content\\Img\\Streak");
                starTexture = content.Load<Texture2D>("Content\\Img\\Star");
                checkerTexture = content.Load<Texture2D>("Content\\Img\\Checker");
                galdalorTexture = content.Load<Texture2D>("Content\\Img\\Galdalor");
            }
        }


        /// <summary>
        /// Unloads graphics content for this screen
        /// </summary>
        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // All content is unloaded when ScreenManager is shut down - not just
            // background contents.
        }

        /// <summary>
        /// Updates the background screen. Unlike most screens, the update
        /// isn't affected by being covered by another screen. We want the 
        /// background screen to remain unchanged so it can serve as the
        /// background to several different menu screens.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                           bool coveredByOtherScreen)
        {
            // Passing false for coveredByOtherScreen keeps this screen transitioning as if
            // uncovered while menus sit above it.
            base.Update(gameTime, otherScreenHasFocus, false);
            
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Frame time is capped at 0.02 seconds, so one long frame cannot make the logo or
            // particles jump.
            if (delta > 0.02f)
            {
                delta = 0.02f;
            }

            GameScreen[] screen = ScreenManager.GetScreens();
            // The last screen is the topmost one. Its ShowsLogo and BackMode drive the look, and
            // mode holds until the next Update.
            GameScreen topScreen = screen.Last();
            if (!topScreen.ShowsLogo)
            {
                logoY -= delta * 500.0f;
                if (logoY < -300.0f)
                {
                    logoY = -300.0f;
                }
            }
            else
            {
                logoY += delta * 500.0f;
                if (logoY > 50.0f)
                {
                    logoY = 50.0f;
                }
            }
            mode = topScreen.BackMode;
            Viewport rect = ScreenManager.GraphicsDevice.Viewport;
            if (mode == BackgroundMode.Checker)
            {
                // The checker fades in one alpha unit per call, not per second, and reaches 64
                // after 64 updates. Its scroll drops one pixel per call and wraps to the texture
                // width.
                checkerColor.A += 1;
                if (checkerColor.A > 64)
                {
                    checkerColor.A = 64;
                }
                checkerScroll--;
                if (checkerScroll <= 0)
                {
                    checkerScroll = checkerTexture.Width;
                }
            }
            else if (mode == BackgroundMode.Galdalors)
            {
                // Alpha is a byte, so going below zero wraps to a large value, which the over-64
                // test pins to 0. For example, 2 minus 3 wraps to 255 and then becomes 0. When
                // Checker mode returns, the fade-in resumes from whatever level was left.
                checkerColor.A -= 3;
                if (checkerColor.A > 64)
                {
                    checkerColor.A = 0;
                }
                galdalorColor.A += 1;
                if (galdalorColor.A > 16)
                {
                    galdalorColor.A = 16;
                }
                galdalorScroll -= 2;
                if (galdalorScroll <= 0)
                {
                    galdalorScroll = galdalorTexture.Width;
                }
            }
            else
            {
                checkerColor.A -= 1;
                if (checkerColor.A > 64)
                {
                    checkerColor.A = 0;
                }
                // The same wrap check as above, with 16 as the galdalor ceiling.
                galdalorColor.A -= 1;
                if (galdalorColor.A > 16)
                {
                    galdalorColor.A = 0;
                }
            }
            // This gives grey tints whose brightness tracks their opacity; for example, alpha 64
            // gives the colour (64, 64, 64, 64).
            checkerColor.R = checkerColor.A;
            checkerColor.G = checkerColor.A;
            checkerColor.B = checkerColor.A;
            galdalorColor.R = galdalorColor.A;
            galdalorColor.G = galdalorColor.A;
            galdalorColor.B = galdalorColor.A;
            if (delta < 0.5f)
            {
                for (int i = 0; i < streakCount; i++)
                {
                    switch (Particles[i].Type)
                    {
                        case BackgroundMode.Streak:
                            // At five viewport widths per second, a streak crosses the screen in
                            // 0.2 seconds, which is one tenth of the width per capped update.
                            Particles[i].Pos.X += delta * 5 * rect.Width;
                            if (Particles[i].Pos.X > rect.Width)
                            {
                                // The respawn uses the current mode, not this particle's Type, and
                                // that is how the pool moves over to a new look.
                                NewParticle(ref Particles[i]);
                            }
                            break;
                        case BackgroundMode.Checker:
                            break;
                        case BackgroundMode.Stars:
                            Particles[i].Pos.X += Particles[i].Vel.X * delta;
                            // Stars fall at 200 plus 150 times Vel.Y pixels per second, which is
                            // 215 to 365 for Vel.Y between 0.1 and 1.1.
                            Particles[i].Pos.Y += (Particles[i].Vel.Y * 150 + 200) * delta;
                            Particles[i].Rot += Particles[i].RotVel * delta;
                            if (Particles[i].Pos.Y > rect.Height)
                            {
                                NewParticle(ref Particles[i]);
                            }
                            break;
                        case BackgroundMode.Galdalors:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Places a particle that has left the screen according to the current mode. Checker and
        /// Galdalors modes park it, hidden, left of the screen with its old Type, so Update keeps
        /// moving and respawning it unseen until a particle mode returns.
        /// </summary>
        private void NewParticle(ref ScreenParticle p)
        {
            Viewport rect = ScreenManager.GraphicsDevice.Viewport;
            switch (mode)
            {
                case BackgroundMode.Streak:
                    p.Pos.X = -rand.Next(300);
                    p.Pos.Y = rand.Next(rect.Height);
                    p.IsActive = true;
                    p.Type = mode;
                    break;
                case BackgroundMode.Checker:
                    p.Pos.X = -rand.Next(300);
                    p.Pos.Y = rand.Next(rect.Height);
                    p.IsActive = false;
                    break;
                case BackgroundMode.Stars:
                    // Stars start above the top edge, up to one viewport height higher, and some
                    // start partly off the left edge.
                    p.Pos.X = -starTexture.Width + rand.Next(starTexture.Width + rect.Width);
                    p.Pos.Y = -starTexture.Height - rand.Next(rect.Height);
                    // Vel.X spans -5 to 5 pixels per second, Rot spans 0 to pi, and RotVel spans
                    // -0.5 to 0.5 radians per second. Vel.Y also scales the sprite.
                    p.Vel.X = (float)rand.NextDouble() * 10 - 5;
                    p.Vel.Y = 0.1f + (float)(rand.NextDouble());
                    p.Rot = (float)rand.NextDouble() * MathHelper.Pi;
                    p.RotVel = (float)rand.NextDouble() - 0.5f;
                    p.IsActive = true;
                    p.Type = mode;
                    break;
                case BackgroundMode.Galdalors:
                    p.Pos.X = -rand.Next(300);
                    p.Pos.Y = rand.Next(rect.Height);
                    p.IsActive = false;
                    break;
            }
        }


        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Viewport rect = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, rect.Width, rect.Height);
            byte fade = TransitionAlpha;
            
            ScreenManager.SpriteBatch.Begin();
            
            ScreenManager.SpriteBatch.Draw(backgroundTexture, fullscreen,
                             new Color(fade, fade, fade));
            int tileX, tileY, indX, indY;
            if (mode == BackgroundMode.Checker)
            {
                // Two extra columns and rows cover the gap left by the negative scroll offset.
                tileX = rect.Width / checkerTexture.Width + 2;
                tileY = rect.Height / checkerTexture.Height + 2;
                for (int y = 0; y < tileY; y++)
                {
                    for (int i = 0; i < tileX; i++)
                    {
                        // Both axes subtract the same scroll, so checker tiles drift right and
                        // down. For example, with a 1280-wide viewport and a 128-pixel tile, 12
                        // columns start between -128 and -1 and cover the width.
                        indX = -checkerScroll + i * checkerTexture.Width;
                        indY = -checkerScroll + y * checkerTexture.Height;
                        ScreenManager.SpriteBatch.Draw(checkerTexture, new Vector2(indX, indY), checkerColor);
                    }
                }
            }
            else if (mode == BackgroundMode.Galdalors)
            {
                tileX = rect.Width / galdalorTexture.Width + 2;
                tileY = rect.Height / galdalorTexture.Height + 2;
                for (int y = 0; y < tileY; y++)
                {
                    for (int i = 0; i < tileX; i++)
                    {
                        indX = -galdalorScroll + i * galdalorTexture.Width;
                        // Here the vertical offset grows with the scroll, so the tiles drift right
                        // and up. Subtracting the texture width starts the first row at or above
                        // the top edge.
                        indY = -galdalorTexture.Width+galdalorScroll + y * galdalorTexture.Height;
                        ScreenManager.SpriteBatch.Draw(galdalorTexture, new Vector2(indX, indY), galdalorColor);
                    }
                }
            }
            else
            {
                // Particles are drawn only outside the tile modes, although Update keeps moving
                // them.
                for (int i = 0; i < streakCount; i++)
                {
                    ScreenParticle p = Particles[i];

                    if (p.IsActive)
                    {
                        switch (p.Type)
                        {
                            case BackgroundMode.Streak:
                                ScreenManager.SpriteBatch.Draw(streakTexture, p.Pos, Color.White);
                                break;
                            case BackgroundMode.Checker:
                                break;
                            case BackgroundMode.Stars:
                                // Stars are rotated by Rot about the texture centre and scaled by
                                // Vel.Y, so slower stars look smaller.
                                ScreenManager.SpriteBatch.Draw(starTexture, p.Pos, null, Color.White.NewWithAlpha(0.25f),
                                    
                                    p.Rot,
                                    new Vector2(starTexture.Width / 2, starTexture.Height / 2), p.Vel.Y, SpriteEffects.None, 0.0f);
                                break;
                            case BackgroundMode.Galdalors:
                                break;
                        }
                    }
                }
                
            }
            
            ScreenManager.SpriteBatch.Draw(titleTexture, new Vector2((rect.Width - titleTexture.Width) / 2, logoY),
            Color.White);

            SpriteFont font = ScreenManager.BackGroundFont;
            PresentationParameters pp = ScreenManager.colMan.device.PresentationParameters;
            Vector2 textScale = new Vector2(1.75f, 2.5f);
            // Breadcrumbs sit at the bottom left inside the safe area. Subtracting LineSpacing
            // times the 2.5 vertical scale rests the scaled line on the safe margin.
            Vector2 textPos = new Vector2(CollectionManager.safeX + 10, pp.BackBufferHeight - CollectionManager.safeY - font.LineSpacing * textScale.Y);
            Color textColour = Color.White.NewWithAlpha(0.1f);
            foreach (string crumb in ScreenManager.MenuCrumbs)
            {
                Vector2 size = font.MeasureString(crumb);
                ScreenManager.SpriteBatch.DrawString(font, crumb, textPos, textColour, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
                // Each crumb starts where the previous scaled one ended; a crumb measuring 40
                // pixels moves the next one along by 70.
                textPos.X += 0f + size.X * textScale.X;
            }
            // Everything is drawn in one batch, so draw order is layer order, and base.Draw runs
            // only after the batch ends.
            ScreenManager.SpriteBatch.End();
            
            base.Draw(gameTime);
        }
    }
}
