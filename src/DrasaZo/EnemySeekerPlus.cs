/*
 * Defines the SeekerPlus enemy by configuring its base: a fixed 0.5 by 0.5 size, starting velocity
 * and rotation from the caller, a single point of life, acceleration values, a death sound and
 * bumpable contact.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Xna = Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class EnemySeekerPlus : EnemyObject
    {
        public EnemySeekerPlus(
            float velX, float velY, float rotZ,
            Matrix[] bones)
            : base(new Vector2(.5f), rotZ, (int)EnemyType.SeekerPlus, bones)
        {
            this.velX = velX;
            this.velY = velY;
            maxLife = 1;
            maxAcc = 40;
            acc = 80;
            deathSound = "SmallDeath";

            bumpable = true;
        }
    }
}
