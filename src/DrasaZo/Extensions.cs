/*
 * Small stateless extension methods: clamping floats to the unit range, checking a signed-in
 * gamer's purchase privilege, rebuilding colors with a new alpha or a randomly darker luminance,
 * drawing shadowed or centred text, centring textures in a viewport, and cropping one rectangle to
 * another.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace DrasaZo
{
    public class PooExtensions
    {
        public PooExtensions()
        {
        }
    }

    public static class FloatExtensions
    {
        /// <summary>
        /// Values below 0 give 0 and above 1 give 1; NaN fails both tests and comes back unchanged.
        /// </summary>
        public static float Clamp(this float val)
        {
            if (val < 0f)
            {
                return 0f;
            }
            else if (val > 1f)
            {
                return 1f;
            }
            return val;
        }
    }

    public static class PlayerIndexExtensions
    {
        public static bool CanBuyGame(this PlayerIndex player)
        {
            // The indexer yields null when no gamer is signed in on that index, which is treated
            // as no permission to buy.
            SignedInGamer sig = Gamer.SignedInGamers[player];
            if (sig == null) { return false; }
            return sig.Privileges.AllowPurchaseContent;
        }
    }

    public static class ColorExtensions
    {
        public static Color NewWithAlpha(this Color c, float alpha)
        {
            // Only W is replaced in the 0 to 1 vector, and FromNonPremultiplied multiplies the
            // kept RGB by the new alpha, so white with alpha 0.5 becomes half-intensity grey at
            // half alpha.
            Vector4 v = c.ToVector4();
            v.W = alpha;
            return Color.FromNonPremultiplied(v);
        }

        public static Color NewWithAlpha(this Color c, byte alpha)
        {
            Vector4 v = c.ToVector4();
            // The byte is scaled into the 0 to 1 range first, so 51 becomes 0.2.
            v.W = alpha / 255f;
            return Color.FromNonPremultiplied(v);
        }

        public static Color Distort(this Color c, Random rand)
        {
            ColourHSL hsl = new ColourHSL(c);
            // Luminance drops by a random share of itself, up to half: 0.8 with a draw of 0.5
            // loses 0.8 * 0.5 * 0.5 = 0.2 and ends at 0.6; the clamp bounds the amount removed.
            hsl.Luminance = hsl.Luminance - (hsl.Luminance * (float)rand.NextDouble()* 0.5f).Clamp();
            return hsl.ToColor();
        }
    }

    public static class SpriteBatchExtensions
    {
        public static void DrawString(this SpriteBatch sb, SpriteFont font, String text, Vector2 position,
           Color textColor, Color shadowColor)
        {
            // The shadow is queued before the text so that, in submission order, the text is drawn
            // over it.
            sb.DrawString(font, text, position + GameStateManagement.ScreenManager.ShadowOffset, shadowColor);
            sb.DrawString(font, text, position, textColor);
        }

        public static void DrawString(this SpriteBatch sb, SpriteFont font, String text, Vector2 position,
            Color textColor, Color shadowColor, float scale)
        {
            sb.DrawString(font, text, position + GameStateManagement.ScreenManager.ShadowOffset,
                shadowColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            sb.DrawString(font, text, position, textColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        public static void DrawStringCentreAligned(this SpriteBatch sb, SpriteFont font, string name, Vector2 centre, int heightOffset, Color textColor, Color shadowColor)
        {
            Vector2 nameSize = font.MeasureString(name);
            // Only X is centred: a name 120 wide at centre (400,300) with heightOffset 20 starts
            // at (340,320); this shadow uses a fixed one-pixel offset rather than the screen
            // manager's.
            Vector2 pos = centre + new Vector2(-nameSize.X / 2, heightOffset);
            sb.DrawString(font, name, pos + Vector2.One, shadowColor, 0.0f, new Vector2(0f, 0f), 1.0f, SpriteEffects.None, 0f);
            sb.DrawString(font, name, pos, textColor, 0.0f, new Vector2(0f, 0f), 1.0f, SpriteEffects.None, 0f);
        }

        public static void DrawStringCentreAligned(this SpriteBatch sb, SpriteFont font, string name, Vector2 centre, float scale, Color textColor, Color shadowColor)
        {
            Vector2 nameSize = font.MeasureString(name);
            // Using the text's middle as origin centres the string on both axes and scales it
            // around that point.
            Vector2 cen = new Vector2(nameSize.X / 2, nameSize.Y / 2);
            sb.DrawString(font, name, centre + Vector2.One, shadowColor, 0.0f, cen, scale, SpriteEffects.None, 0f);
            sb.DrawString(font, name, centre, textColor, 0.0f, cen, scale, SpriteEffects.None, 0f);
        }

        public static void DrawViewCenter(this SpriteBatch sBatch, Texture2D tex, Rectangle viewPort, Color c)
        {
            // Integer division places the top-left from the viewport's width and height alone,
            // ignoring its X and Y: an 800 by 480 view and a 200 by 100 texture give (300,190).
            sBatch.Draw(tex,
                            new Vector2(viewPort.Width / 2 - tex.Width / 2, viewPort.Height / 2 - tex.Height / 2),
                            c);
        }


        public static void DrawViewCenter(this SpriteBatch sBatch, Texture2D tex, Rectangle viewPort, Vector2 scale, Color c)
        {
            float x = ((float)tex.Width) / 2f;
            float y = ((float)tex.Height) / 2f;
            sBatch.Draw(tex, new Vector2(viewPort.Center.X, viewPort.Center.Y), null,
                                            c, 0.0f, new Vector2(x, y), scale,
                                            SpriteEffects.None, 0f);
        }
    }

    public static class RectangleExtensions
    {
        public static Rectangle Crop(this Rectangle srcRect, Rectangle bounds)
        {
            Rectangle cropped = srcRect;

            // Crop the edges
            int dif;
            // Edges are trimmed right, bottom, left, top in turn, each against the already cropped
            // rectangle; an overhang larger than the remaining size returns Rectangle.Empty, while
            // an equal one leaves zero width or height.
            if (cropped.Right > bounds.Right)
            {
                dif = (cropped.Right - bounds.Right);
                if (dif > cropped.Width)
                {
                    return Rectangle.Empty;
                }
                cropped.Width = cropped.Width - dif;
            }

            if (cropped.Bottom > bounds.Bottom)
            {
                dif = (cropped.Bottom - bounds.Bottom);
                if (dif > cropped.Height)
                {
                    return Rectangle.Empty;
                }
                cropped.Height = cropped.Height - dif;
            }

            if (cropped.X < bounds.X)
            {
                // A source at X -5, width 20, against bounds starting at 0 gives dif 5, moving X
                // to 0 and leaving width 15.
                dif = bounds.X - cropped.X;
                if (dif > cropped.Width)
                {
                    return Rectangle.Empty;
                }
                cropped.X = bounds.X;
                cropped.Width = cropped.Width - dif;
            }

            if (cropped.Y < bounds.Y)
            {
                dif = bounds.Y - cropped.Y;
                if (dif > cropped.Height)
                {
                    return Rectangle.Empty;
                }
                cropped.Y = bounds.Y;
                cropped.Height = cropped.Height - dif;
            }

            return cropped;
        }
    }
}
