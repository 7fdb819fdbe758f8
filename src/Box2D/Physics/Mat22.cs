/*
 * A 2x2 float matrix stored as two column vectors, with a rotation constructor, transpose,
 * inverse, addition and products with another matrix or a vector.
 */
using Microsoft.Xna.Framework;
using DrasaZo;

namespace Box2D.Physics
{
	public struct Mat22
	{
		public Vector2 col1, col2;

		/// <summary>
		/// Builds a rotation matrix with columns (cos, sin) and (-sin, cos); angle 0 gives the
		/// identity.
		/// </summary>
		public Mat22(float angle)
		{
			float c = PooMath.Cos(angle), s = PooMath.Sin(angle);
			col1.X = c; col2.X = -s;
			col1.Y = s; col2.Y = c;
		}

		public Mat22(Vector2 c1, Vector2 c2)
		{
			col1 = c1;
			col2 = c2;
		}

		public Mat22 Transpose()
		{
			Mat22 B;
			B.col1.X = col1.X; B.col1.Y = col2.X;
			B.col2.X = col1.Y; B.col2.Y = col2.Y;
			return B;
		}

		public Mat22 Invert()
		{
			float a = col1.X, b = col2.X, c = col1.Y, d = col2.Y;
			Mat22 B;
			float det = a * d - b * c;
			// A matrix with determinant 0 is returned as it is.
			if (det == 0.0f)
			{
				return this;
			}
			// E.g. columns (2,0) and (0,4) give det 8, so the result has columns (0.5,0) and
			// (0,0.25).
			det = 1.0f / det;
			B.col1.X = det * d; B.col2.X = -det * b;
			B.col1.Y = -det * c; B.col2.Y = det * a;
			return B;
		}

		public static Mat22 operator +(Mat22 A, Mat22 B)
		{
			Vector2 v;

            v = A.col1;
            v.X += B.col1.X;
            v.Y += B.col1.Y;

			Vector2 u;

            u = A.col2;
            u.X += B.col2.X;
            u.Y += B.col2.Y;

			return new Mat22(v, u);
		}

		// C = A * B
		public static Mat22 operator *(Mat22 A, Mat22 B)
		{

            // Each result column is A applied to the matching column of B, which is the ordinary
            // product A·B.
            return new Mat22(A * B.col1, A * B.col2);
		}

		// u = A * v
		public static Vector2 operator *(Mat22 A, Vector2 v)
		{
			return new Vector2(A.col1.X * v.X + A.col2.X * v.Y, A.col1.Y * v.X + A.col2.Y * v.Y);
		}
	}
}
