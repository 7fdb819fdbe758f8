using Microsoft.Xna.Framework;

namespace Box2D.Physics
{
    /// <summary>
    /// Small vector helpers of the 2D solver: dot and cross products, absolute values and sign.
    /// </summary>
    public static class MathPhysics
    {
        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        /// <summary>
        /// The z of the 3D cross product of two vectors in the plane.
        /// </summary>
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// A vector crossed with a spin of s about z: (s * a.Y, -s * a.X).
        /// </summary>
        public static Vector2 Cross(Vector2 a, float s)
        {
            return new Vector2(s * a.Y, -s * a.X);
        }

        /// <summary>
        /// A spin of s about z crossed with a vector: (-s * a.Y, s * a.X), the velocity that spin
        /// gives a point at offset a.
        /// </summary>
        public static Vector2 Cross(float s, Vector2 a)
        {
            return new Vector2(-s * a.Y, s * a.X);
        }

        public static Vector2 Abs(Vector2 a)
        {
            return new Vector2(System.Math.Abs(a.X), System.Math.Abs(a.Y));
        }

        public static Mat22 Abs(Mat22 a)
        {
            return new Mat22(Abs(a.col1), Abs(a.col2));
        }

        /// <summary>
        /// -1 for negative values and 1 otherwise, so 0 counts as positive.
        /// </summary>
        public static float Sign(float x)
        {
            return x < 0.0f ? -1.0f : 1.0f;
        }
    }
}
