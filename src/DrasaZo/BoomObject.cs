/*
 * Explosion object drawn as a uniform scale by tSize followed by a translation fixed at Reset. A
 * normal boom shrinks tSize by one unit per second and deactivates below 0.01, so a size-2 boom
 * lasts about two seconds; an expander grows by 20 units per second, deactivates once past size
 * and fades its maskColour alpha as it grows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
    public class BoomObject : ModelObject
    {
		Matrix positionMatrix;

        public BaseObject source;
        public bool IsExpander = false;

		public BoomObject (Vector2 size, int subType, Matrix[] bones) :
			base (size, subType, bones, false, false)
		{
			Init (size);
		}

		public void Init(Vector2 size)
		{
			// maxLife scales with size: size 2 gives 8.
			maxLife = (int)(size.X * 4);
			this.size = size.X;
			tSize = size.X;
			aniRate = 0.5f;

			hasDeathSound = false;
			doRotation = false;

			DoesGravity = false;

			velX = 0;
			velY = 0;
			velZ = 0;

			tickCount = 0;
		}

		public override void Update (float deltaTime, float decel, int objNumber)
		{
            if (!IsExpander)
            {
                tSize -= deltaTime;
                if (tSize < 0.01f)
                    Deactivate();
            }
            else
            {
                tSize += 20f * deltaTime;
                if (tSize > size)
                    Deactivate();

                // Alpha falls from 1 to 0 as tSize nears size: size 10 with tSize 5 gives 0.5.
                maskColour.W = 1f - (tSize / size);
            }

			worldMatrix = Transform();

		}

		public override Matrix Transform ()
		{
			return Matrix.CreateScale(tSize) * positionMatrix;
		}

		public override void Reset(float x, float y, float z, bool fullReset, float rand)
		{
			base.Reset (x, y, z, fullReset, rand);

			positionMatrix = Matrix.CreateTranslation(x, y, z);

			worldMatrix = Transform();
		}
    }
}
