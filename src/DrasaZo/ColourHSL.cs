/*
 * Converts colours between byte RGB and hue, saturation and luminance, all held as floats from 0
 * to 1. The Color constructor derives HSL from the largest and smallest channels. ToColor maps
 * back through the static HSLToRGB. Alpha is carried separately, because HSLToRGB builds a Color
 * whose alpha stays at its default of zero.
 */
using System;
using Microsoft.Xna.Framework;


namespace DrasaZo
{
    /// <summary>
    /// Emulates a Color with a HSL Colour Space
    /// </summary>
    public struct ColourHSL
    {
        public float Hue;
        public float Saturation;
        public float Luminance;
        public float Alpha;

        public ColourHSL(float hue, float saturation, float luminance)
        {
            Hue = hue;
            Saturation = saturation;
            Luminance = luminance;

            // Colours built from HSL values are fully opaque.
            Alpha = 1.0f;
        }

        public ColourHSL(Color c)
        {
            float R, G, B;

            R = (float)c.R / 255.0f;
            G = (float)c.G / 255.0f;
            B = (float)c.B / 255.0f;
            Alpha = (float)c.A / 255.0f;

            Hue = 0;
            Saturation = 0;
            Luminance = 0;

            float max = Math.Max(R, G);

            max = Math.Max(max, B);


            float min = Math.Min(R, G);
            min = Math.Min(min, B);

            // Luminance is the midpoint of the extreme channels, so pure black (0) returns here
            // with hue and saturation left at zero.
            Luminance = (min + max) / 2;

            if (Luminance <= 0)
                return;

            float delta = max - min;
            Saturation = delta;

            // A grey (max equals min) returns with saturation and hue at zero. Otherwise delta is
            // scaled by the luminance half: max 1 and min 0.5 give L 0.75, so 0.5 / (2 - 1.5) = 1.
            if (Saturation > 0)
                Saturation /= (Luminance <= 0.5F) ? (max + min) : (2 - max - min);
            else
                return;

            float rD = (max - R) / delta;
            float gD = (max - G) / delta;
            float bD = (max - B) / delta;

            // Hue is counted in sixths of the wheel, picked by which channel is largest and which
            // is smallest, then divided by 6. Pure red (1, 0, 0) gives 5 + bD = 5 + 1 = 6, which
            // is a hue of 1.
            if (R == max)
                Hue = (G == min) ? (5.0f + bD) : (1.0f - gD);
            else if (G == max)
                Hue = (B == min) ? (1.0f + rD) : (3.0f - bD);
            else
                Hue = (R == min) ? (3.0f + gD) : (5.0f - rD);

            Hue /= 6.0f;
        }

        public Color ToColor()
        {
            Color rgb = HSLToRGB(Hue, Saturation, Luminance);
            rgb.A = (byte)(Alpha * 255);
            return rgb;
        }

        public static Color HSLToRGB(float h, float sl, float l)
        {
            float v;
            float r, g, b;

            r = l;
            g = l;
            b = l;

            // v is the largest output channel and m below is the smallest; when v is not positive
            // the colour is black and r, g and b stay at l.
            v = (l <= 0.5f) ? (l * (1.0f + sl)) : (l + sl - l * sl);
            if (v > 0)
            {
                float m;
                float sv;
                int sextant;
                float fract, vsf, mid1, mid2;

                m = l + l - v;
                sv = (v - m) / v;
                // A hue of exactly 1 is the same as 0 (red), so it wraps to sextant 0.
                h = (h * 6.0f) % 6.0f;
                // The integer part picks one of six hue sectors and fract is the position inside
                // it. A hue of 0.25 becomes 1.5, so sector 1 with fract 0.5: red sits halfway down
                // from v and green is at v.
                sextant = (int)h;
                fract = h - ((float)(sextant));
                vsf = v * sv * fract;
                mid1 = m + vsf;
                mid2 = v - vsf;
                switch (sextant)
                {
                    case 0:
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1:
                        r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }
            // Convert.ToByte rounds to the nearest value and throws if a channel scales outside 0
            // to 255.
            return new Color() { R = Convert.ToByte(r * 255.0f), G = Convert.ToByte(g * 255.0f), B = Convert.ToByte(b * 255.0f) };
        }
    }   
}
