/*
 * Static helpers that share no state apart from the mixedColours table. Angle helpers work in
 * degrees and normalise into 0 to 360 through NormaliseAngle. Other helpers pick colours from
 * angles, measure point-to-segment distance and find a rotated object's enclosing box. The DXT1
 * and DXT5 decoders walk 4×4 blocks row by row and unpack them into 32-bit RGBA pixels, red in the
 * top byte. BonesToWorldSpace turns avatar animation bones into world matrices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class PooMath
    {
        public const int ANGLECOUNT = PlayerCollection.colours;

        /// <summary>
        /// Calculates the Sin of an angle given in Radians
        /// </summary>
        /// <param name="angleR">Angle in Radians</param>
        /// <returns></returns>
        public static float Sin(float angleR)
        {
            return (float)Math.Sin(angleR);
        }

        /// <summary>
        /// Calculates the Cos of an angle given in Radians
        /// </summary>
        /// <param name="angleR">Angle in Radians</param>
        /// <returns></returns>
        public static float Cos(float angleR)
        {
            return (float)Math.Cos(angleR);
        }

        //Find Angle between two coordinates
        /// <summary>
        /// Finds the Angle between two points
        /// </summary>
        /// <param name="origin">Point 1</param>
        /// <param name="target">Point 2</param>
        /// <returns>Angle between the two points in Degrees</returns>
        public static float FindAngle(Vector2 origin, Vector2 target)
        {
            // Atan covers only half a turn, so 180 is subtracted when origin.Y is at or above
            // target.Y. The result runs from -270 to 90 and is not normalised.
            float angle = MathHelper.ToDegrees((float)Math.Atan((target.X - origin.X) / (origin.Y - target.Y)));
            if (origin.Y >= target.Y) angle -= 180;
            return angle;
        }

        public static float AngleTo(float currentRot, Vector2 pos, Vector2 targ)
        {
            // Uses the same half-turn Atan method as FindAngle, from pos to targ with the sign
            // flipped, then normalises the sum into 0 to 360.
            float tanASolve = MathHelper.ToDegrees((float)Math.Atan((pos.X - targ.X) / (pos.Y - targ.Y)));
            float tanAngle = -tanASolve - 180;
            if (targ.Y >= pos.Y) tanAngle -= 180;
            tanAngle = NormaliseAngle(tanAngle);
            // Re-expresses the target within 180 of currentRot so turning toward it takes the
            // short way. For currentRot 350 and target 10 the gap is 340, so the target becomes
            // 370; one shift suffices when currentRot is within 0 to 360.
            if (Math.Abs(currentRot - tanAngle) > 180)
            {
                if (currentRot < tanAngle)
                {
                    tanAngle -= 360;
                }
                else
                {
                    tanAngle += 360;
                }
            }

            return tanAngle;
        }

        public static float Vector2Angle(Vector2 vector)
        {
            if (vector.Y == 0)
                vector.Y = 0.0001f; //Avoid div by zero
            // The result lies in 0 to 360, with (0, 1) giving 0. A negative Y adds a half turn:
            // (0, -1) gives -180, which wraps to 180, and (1, 1) gives -45, which wraps to 315.
            float angle = -MathHelper.ToDegrees((float)Math.Atan(vector.X / vector.Y));
            if (vector.Y < 0) angle -= 180;
            while (angle > 360) { angle -= 360; }
            while (angle < 0) { angle += 360; }
            return angle;
        }

        public static float NormaliseAngle(float angle)
        {
            // Both 0 and 360 are kept as they are, so the range is inclusive. Each loop pass moves
            // one full turn, so huge angles take many passes.
            while (angle < 0) { angle += 360; }
            while (angle > 360) { angle -= 360; }
            return angle;
        }

        public static Color ColourFromAngle(float angle)
        {
            angle = NormaliseAngle(angle);
            // Each 60-degree sector ramps one channel up or down: 90 degrees gives sector 1 and f
            // 0.5, so the colour is (0.5, 1, 0).
            float v = angle / 60.0f;
            int i = (int)v;

            float f = v - (float)i;

            float f0 = 0;
            float f1 = (float)(1.0 - f);
            // f2 equals f, written as 1 - (1 - f).
            float f2 = (float)(1.0 - (1.0 - f));


            switch (i)
            {
                case 0:
                    return new Color(new Vector3(1, f2, f0));
                case 1:
                    return new Color(new Vector3(f1, 1, f0));
                case 2:
                    return new Color(new Vector3(f0, 1, f2));
                case 3:
                    return new Color(new Vector3(f0, f1, 1));
                case 4:
                    return new Color(new Vector3(f2, f0, 1));
                case 5:
                    return new Color(new Vector3(1, f0, f1));
                // Only an angle of exactly 360 reaches here, as sector 6. Red matches where sector
                // 0 starts.
                default:
                    return Color.Red;
            }
        }

        /// <summary>
        /// Eight fixed colours, one for each 45-degree slice of the circle.
        /// </summary>
        public static Color[] mixedColours = new Color[] {
            new Color(214, 00, 00),
            new Color(255, 128, 00),
            new Color(255, 216, 00),
            new Color(088, 197, 00),
            new Color(000, 202, 220),
            new Color(002, 115, 255),
            new Color(169, 079, 254),
            new Color(255, 061, 216),
        };
        public static Color MixedColourFromAngle(float angle)
        {
            angle = NormaliseAngle(angle);
            // The modulo folds 360, which NormaliseAngle allows, back onto the first colour: 360 /
            // 45 = 8, and 8 % 8 = 0.
            int i = (int)(angle / 45) % mixedColours.Length;
            return mixedColours[i];
        }

        public static float DistanceFromPointToLineSegment(Vector3 point, Vector3 anchor, Vector3 end)
        {
            Vector3 v = end - anchor;           // Vector from anchor to end.
            float l = v.Length();             // Length of line segment.

            if (l == 0)
            {
                return (point - anchor).Length();           // Return distance from point to either end of line segment if line segment has 0 length.
            }

            v.Normalize();                                           // Normalise vector V.
            // t is how far the point's perpendicular foot lies from anchor along the segment. For
            // anchor (0,0,0), end (10,0,0) and point (4,3,0), t is 4 and the distance is 3.
            float t = Vector3.Dot(point - anchor, v);                // Compute t.

            if (t < 0)
            {
                return (point - anchor).Length();                   // Return distance from point to anchor if t is lower than 0.
            }
            else if (t > l)
            {
                return (point - end).Length();                      // Return distance from point to end if t is bigger than line length.
            }
            else
            {
                return (point - (anchor + v * t)).Length();         // Return anchor to t.
            }
        }
    
        public static AABB GetBoundingBox(ModelObject obj)
        {
            // Projects the rotated half extents onto each axis; absolute values keep them positive
            // in every quadrant. rotZ is in degrees: a 4×2 object at 90 gives px 1 and py 2,
            // swapping width and height around centre (x, y).
            float sin = (float)Math.Abs(Math.Sin(MathHelper.ToRadians(obj.rotZ)));
            float cos = (float)Math.Abs(Math.Cos(MathHelper.ToRadians(obj.rotZ)));
            float szx = obj.sizeX / 2;
            float szy = obj.sizeY / 2;
            float px = (szx * cos) + (szy * sin);
            float py = (szx * sin) + (szy * cos);
            Vector2 min = new Vector2(obj.x - px,
                obj.y - py);
            Vector2 max = new Vector2(obj.x + px,
                obj.y + py);
            return new AABB(min, max);
        }

        #region BLockDecompress
        /// <summary>
        /// Packs red into the top byte and alpha into the lowest, so (1, 2, 3, 4) becomes
        /// 0x01020304.
        /// </summary>
        private static uint PackRGBA(byte r, byte g, byte b, byte a)
        {
            return ((uint)r << 24 |
                    (uint)g << 16 |
                    (uint)b << 8 |
                    a);
        }

        /// <summary>
        /// Decodes one 8-byte block. It holds two little-endian 16-bit endpoint colours in 5:6:5
        /// bits, then 32 bits with a 2-bit palette index per pixel. Pixels go to (x + i, y + j) in
        /// a row-major buffer width pixels wide.
        /// </summary>
        private unsafe static void DecompressBlockDXT1(
    UInt32 x,
    UInt32 y,
    UInt32 width,
    byte* blockStorage,
    uint* image)
        {
            UInt16 c0 = (UInt16)(*(blockStorage + 0) + *(blockStorage + 1) * 256);
            UInt16 c1 = (UInt16)(*(blockStorage + 2) + *(blockStorage + 3) * 256);

            UInt32 temp;

            // Widens each 5- or 6-bit channel to 0 to 255 with rounding. A 5-bit 31 gives temp
            // 7921, then (247 + 7921) / 32 = 255; 0 stays 0.
            temp = (uint)((c0 >> 11) * 255 + 16);
            byte r0 = (byte)((temp / 32 + temp) / 32);
            temp = (uint)(((c0 & 0x07E0) >> 5) * 255 + 32);
            byte g0 = (byte)((temp / 64 + temp) / 64);
            temp = (uint)((c0 & 0x001F) * 255 + 16);
            byte b0 = (byte)((temp / 32 + temp) / 32);

            temp = (uint)((c1 >> 11) * 255 + 16);
            byte r1 = (byte)((temp / 32 + temp) / 32);
            temp = (uint)(((c1 & 0x07E0) >> 5) * 255 + 32);
            byte g1 = (byte)((temp / 64 + temp) / 64);
            temp = (uint)((c1 & 0x001F) * 255 + 16);
            byte b1 = (byte)((temp / 32 + temp) / 32);

            UInt32 blockValue = (UInt32)
                (*(blockStorage + 4) +
                (*(blockStorage + 5) << 8) +
                (*(blockStorage + 6) << 16) +
                (*(blockStorage + 7) << 24));
            for (UInt32 j = 0; j < 4; j++)
            {
                for (UInt32 i = 0; i < 4; i++)
                {
                    UInt32 color = 0;
                    // Pixel (i, j) reads bits 2(4j + i) and the bit above it, so pixel (1, 2)
                    // reads bits 18 and 19.
                    UInt32 index = (UInt32)((blockValue >> (Int32)(2 * (4 * j + i))) & 0x03);

                    // When c0 > c1 the palette holds both endpoints and two colours at thirds
                    // between them. Otherwise index 2 is the midpoint and index 3 is opaque black.
                    if (c0 > c1)
                    {
                        switch (index)
                        {
                            case 0: color = PackRGBA(r0, g0, b0, 255); break;
                            case 1: color = PackRGBA(r1, g1, b1, 255); break;
                            case 2: color = PackRGBA((byte)((2 * r0 + r1) / 3), (byte)((2 * g0 + g1) / 3), (byte)((2 * b0 + b1) / 3), 255); break;
                            case 3: color = PackRGBA((byte)((r0 + 2 * r1) / 3), (byte)((g0 + 2 * g1) / 3), (byte)((b0 + 2 * b1) / 3), 255); break;
                        }
                    }
                    else
                    {
                        switch (index)
                        {
                            case 0: color = PackRGBA(r0, g0, b0, 255); break;
                            case 1: color = PackRGBA(r1, g1, b1, 255); break;
                            case 2: color = PackRGBA((byte)((r0 + r1) / 2), (byte)((g0 + g1) / 2), (byte)((b0 + b1) / 2), 255); break;
                            case 3: color = PackRGBA(0, 0, 0, 255); break;
                        }
                    }

                    // Columns at or beyond width are skipped.
                    if (x + i < width)
                    {
                        *(image + ((y + j) * width + (x + i))) =
                            color;
                    }
                }
            }
        }

        /// <summary>
        /// Decodes a whole DXT1 image into image, which must hold width × height packed pixels.
        /// Width and height are divided by 4, so only whole blocks are decoded and a trailing 1 to
        /// 3 pixel strip is left untouched.
        /// </summary>
        public unsafe static void BlockDecompressImageDXT1(
    UInt32 width,
    UInt32 height,
    byte* blockStorage,
    uint* image)
        {
            UInt32 blockCountX = width / 4;
            UInt32 blockCountY = height / 4;

            for (UInt32 j = 0; j < blockCountY; j++)
            {
                for (UInt32 i = 0; i < blockCountX; i++)
                    DecompressBlockDXT1(4 * i, 4 * j, width, blockStorage + i * 8, image);
                // Each block row takes blockCountX × 8 bytes, so the pointer moves one block row
                // after the inner loop. A width of 64 gives 16 blocks and 128 bytes.
                blockStorage += blockCountX * 8;
            }
        }

        /// <summary>
        /// Decodes one 16-byte block. Bytes 0 to 1 are the alpha endpoints and bytes 2 to 7 hold
        /// sixteen 3-bit alpha indices (48 bits). Bytes 8 to 15 are laid out like a DXT1 colour
        /// block.
        /// </summary>
        private unsafe static void DecompressBlockDXT5(
    UInt32 x,
    UInt32 y,
    UInt32 width,
    byte* blockStorage,
    uint* image)
        {
            byte alpha0 = *blockStorage;
            byte alpha1 = *(blockStorage + 1);

            byte* bits = blockStorage + 2;
            // The 48 index bits are split into a low 16-bit part from bits[0..1] and a high 32-bit
            // part from bits[2..5].
            UInt32 alphaCode1 = (UInt32)(bits[2] | (bits[3] << 8) | (bits[4] << 16) | (bits[5] << 24));
            UInt16 alphaCode2 = (UInt16)(bits[0] | (bits[1] << 8));

            UInt16 color0 = (UInt16)(*(blockStorage + 8) + *(blockStorage + 9) * 256);
            UInt16 color1 = (UInt16)(*(blockStorage + 10) + *(blockStorage + 11) * 256);

            UInt32 temp;

            temp = (uint)((color0 >> 11) * 255 + 16);
            byte r0 = (byte)((temp / 32 + temp) / 32);
            temp = (uint)(((color0 & 0x07E0) >> 5) * 255 + 32);
            byte g0 = (byte)((temp / 64 + temp) / 64);
            temp = (uint)((color0 & 0x001F) * 255 + 16);
            byte b0 = (byte)((temp / 32 + temp) / 32);

            temp = (uint)((color1 >> 11) * 255 + 16);
            byte r1 = (byte)((temp / 32 + temp) / 32);
            temp = (uint)(((color1 & 0x07E0) >> 5) * 255 + 32);
            byte g1 = (byte)((temp / 64 + temp) / 64);
            temp = (uint)((color1 & 0x001F) * 255 + 16);
            byte b1 = (byte)((temp / 32 + temp) / 32);

            UInt32 blockValue = (UInt32)
                (*(blockStorage + 12) +
                (*(blockStorage + 13) << 8) +
                (*(blockStorage + 14) << 16) +
                (*(blockStorage + 15) << 24));
            for (UInt32 j = 0; j < 4; j++)
            {
                for (UInt32 i = 0; i < 4; i++)
                {
                    UInt16 alphaCodeIndex = (UInt16)(3 * (4 * j + i));

                    UInt16 alphaCode;

                    // Pixel k's three bits start at bit 3k. Pixels 0 to 4 lie wholly in the low
                    // word, and pixel 5 takes bit 15 of the low word plus bits 0 and 1 of the high
                    // word. Later pixels read the high word at 3k - 16.
                    if (alphaCodeIndex <= 12)
                    {
                        alphaCode = (UInt16)((alphaCode2 >> alphaCodeIndex) & 0x07);
                    }
                    else if (alphaCodeIndex == 15)
                    {
                        alphaCode = (UInt16)((alphaCode2 >> 15) | ((alphaCode1 << 1) & 0x06));
                    }
                    else
                    {
                        alphaCode = (UInt16)((alphaCode1 >> (alphaCodeIndex - 16)) & 0x07);
                    }

                    byte finalAlpha;
                    if (alphaCode == 0)
                    {
                        finalAlpha = alpha0;
                    }
                    else if (alphaCode == 1)
                    {
                        finalAlpha = alpha1;
                    }
                    else
                    {
                        // If alpha0 > alpha1, codes 2 to 7 are six even steps: alpha0 255, alpha1
                        // 0 and code 2 give (6 × 255) / 7 = 218. Otherwise codes 2 to 5 are four
                        // steps and codes 6 and 7 are 0 and 255.
                        if (alpha0 > alpha1)
                        {
                            finalAlpha = (byte)(((8 - alphaCode) * alpha0 + (alphaCode - 1) * alpha1) / 7);
                        }
                        else
                        {
                            if (alphaCode == 6)
                                finalAlpha = 0;
                            else if (alphaCode == 7)
                                finalAlpha = 255;
                            else
                                finalAlpha = (byte)(((6 - alphaCode) * alpha0 + (alphaCode - 1) * alpha1) / 5);
                        }
                    }

                    // Colour indices always use the four-colour palette here, whatever the order
                    // of color0 and color1.
                    byte colorCode = (byte)((blockValue >> (Int32)(2 * (4 * j + i))) & 0x03);

                    UInt32 color = 0;
                    switch (colorCode)
                    {
                        case 0:
                            color = PackRGBA(r0, g0, b0, finalAlpha);
                            break;
                        case 1:
                            color = PackRGBA(r1, g1, b1, finalAlpha);
                            break;
                        case 2:
                            color = PackRGBA((byte)((2 * r0 + r1) / 3), (byte)((2 * g0 + g1) / 3), (byte)((2 * b0 + b1) / 3), finalAlpha);
                            break;
                        case 3:
                            color = PackRGBA((byte)((r0 + 2 * r1) / 3), (byte)((g0 + 2 * g1) / 3), (byte)((b0 + 2 * b1) / 3), finalAlpha);
                            break;
                    }

                    if (x + i < width)
                        *(image + ((y + j) * width + (x + i))) = color;
                }
            }
        }

        public unsafe static void BlockDecompressImageDXT5(
            UInt32 width,
            UInt32 height,
            byte* blockStorage,
            uint* image)
        {
            UInt32 blockCountX = width / 4;
            UInt32 blockCountY = height / 4;

            for (UInt32 j = 0; j < blockCountY; j++)
            {
                for (UInt32 i = 0; i < blockCountX; i++)
                    DecompressBlockDXT5(i * 4, j * 4, width, blockStorage + i * 16, image);
                // Blocks are 16 bytes, so each block row takes blockCountX × 16 bytes.
                blockStorage += blockCountX * 16;
            }
        }
        #endregion

        /// <summary>
        /// Fills boneToUpdate with world matrices, computing each as animation × bind pose × the
        /// parent's world matrix. The loop covers indices 0 to 70, so all three lists need at least
        /// 71 entries.
        /// </summary>
        public static void BonesToWorldSpace(Microsoft.Xna.Framework.GamerServices.AvatarRenderer renderer, IList<Matrix> animationBones, List<Matrix> boneToUpdate)
        {
            IList<Matrix> bindPose = renderer.BindPose;
            IList<int> parentBones = renderer.ParentBones;
            for (int index = 0; index < 71; ++index)
            {
                // Root bones (parent -1) use renderer.World. Other bones read their parent's entry
                // already written in this pass, so each parent must come before its children in
                // index order.
                Matrix matrix = parentBones[index] != -1 ? boneToUpdate[parentBones[index]] : renderer.World;
                boneToUpdate[index] = Matrix.Multiply(Matrix.Multiply(animationBones[index], bindPose[index]), matrix);
            }
        }
    }
}
