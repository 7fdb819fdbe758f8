/*
 * An enemy with size 0.5, one life, and bumping turned off. Its shot timer adds the elapsed time
 * each update, and whenever the total passes the rate it resets and sets frame 2, before the base
 * enemy update runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameStateManagement;

namespace DrasaZo
{
    public class EnemyTurret : EnemyObject
    {
        float shotCount1;
        float shootRate1;
        

        float shotVel;
        public EnemyTurret(float velX, float velY,float rotZ, float shotRate, float shotVel, Matrix[] bones)
            : base(new Vector2(.5f), rotZ,(int)EnemyType.Turret, bones)
        {
            this.velX = velX;
            this.velY = velY;
            
            this.rotZ = rotZ;
            
            maxLife = 1;

            maxAcc = 40f;
            acc = 80f;

            shotCount1 = 0;
            shootRate1 = shotRate;

            this.shotVel = shotVel;
            bumpable = false;
        }

        

        public override void Update(float deltaTime, float decel, int objNumber)
        {

            shotCount1 += deltaTime;
            if (shotCount1 > shootRate1)
            {
                // Any excess over the rate is dropped. With rate 2, a total of 2.1 s resets to 0,
                // not 0.1.
                shotCount1=0;
                frame = 2;
            }
            base.Update(deltaTime, decel, objNumber);
        }
        
    }
}
