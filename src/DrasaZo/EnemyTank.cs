/*
 * Enemy that, on each update, finds the closest player, turns rotZ toward that player by rotRate
 * degrees per second and accelerates velX and velY toward the player's position by acc per second,
 * each clamped to ±maxAcc. A shot timer sets frame to 2 whenever it passes shootRate1, and
 * base.Update runs last to apply the new values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
	public class EnemyTank : EnemyObject
	{
		float shotCount1;
		float shootRate1;
        float shotVel;
        float rotRate;

		public EnemyTank (float velX, float velY, float rotZ, float shotRate, float shotVel, Matrix[] bones) : 
			base (new Vector2(0.75f), rotZ, (int)EnemyType.Tank, bones)
		{
			this.velX = velX;
			this.velY = velY;
            // The rotZ argument also sets the turning rate.
            this.rotRate = rotZ;

            maxLife = 1;
			maxAcc = 3;
			acc = 3;

			shotCount1 = 0;
			shootRate1 = shotRate;
            this.shotVel = shotVel;

			bumpable = false;

            doRotation = true;

            aniRate = 0f;
		}

		/// <summary>
		/// Adds 360 once and then wraps: -90 gives 270 and 370 gives 10, but -400 gives -40.
		/// </summary>
		private float NormRot(float rotation)
		{
			float r = rotation;

			if (r < 0)
			{
				r += 360;
			}

			r %= 360;

			return r;
		}

		public override void Update (float deltaTime, float decel, int objNumber)
		{
			targetPlayer = GameStateManagement.ScreenManager.colMan.players.FindClosest(x, y, null);

			if (targetPlayer > -1)
			{
				// Atan yields -90 to 90 degrees; subtracting 180 when the tank's y is at or above
				// the player's picks the other half of the circle.
				float angle = MathHelper.ToDegrees((float)Math.Atan((double)((GameStateManagement.ScreenManager.colMan.players.objects [targetPlayer].x - x) / 
					(y - GameStateManagement.ScreenManager.colMan.players.objects [targetPlayer].y))));

				if (y >= GameStateManagement.ScreenManager.colMan.players.objects [targetPlayer].y)
				{
					angle -= 180;
				}

                // With both angles in 0..360, wrapping the target by 360 makes the tank turn the
                // shorter way round.
                rotZ = PooMath.NormaliseAngle(rotZ);
                angle = PooMath.NormaliseAngle(angle);
                // Example: rotZ 350 and angle 10 differ by 340, so angle becomes 370 and the tank
                // turns up through 360 instead of down through 180.
                if (Math.Abs(rotZ - angle) > 180)
				{
					if (rotZ < angle)
					{
						angle -= 360;
					}
					else
					{
						angle += 360;
					}
				}

				// Steps by a fixed amount without snapping, so rotZ keeps stepping back and forth
				// around the target angle.
				if (rotZ < angle)
				{
					rotZ += rotRate * deltaTime;
				}
				else
				{
					rotZ -= rotRate * deltaTime;
				}

                float targetX = GameStateManagement.ScreenManager.colMan.players.objects[targetPlayer].x;
                float targetY = GameStateManagement.ScreenManager.colMan.players.objects[targetPlayer].y;

                if (targetX > x)
				{
					velX += acc * deltaTime;

					if (velX > maxAcc)
					{
						velX = maxAcc;
					}
				}
				else
				{
					velX -= acc * deltaTime;

					if (velX < -maxAcc)
					{
						velX = -maxAcc;
					}
				}

                if (targetY > y)
				{
					velY += acc * deltaTime;

					if (velY > maxAcc)
					{
						velY = maxAcc;
					}
				}
				else
				{
					velY -= acc * deltaTime;

					if (velY < -maxAcc)
					{
						velY = -maxAcc;
					}
				}
			}

			shotCount1 += deltaTime;

			if (shotCount1 > shootRate1)
			{
				shotCount1 = 0;
				frame = 2;
			}

			base.Update (deltaTime, decel, objNumber);
		}
	}
}
