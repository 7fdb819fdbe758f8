/*
 * Base behaviour shared by enemies. Reset clears the shooting and search timers and then does a
 * full base reset. Update accumulates shot time. A bullet hit enlarges the model and changes its
 * frame, and it passes on to base hit handling only when a player fired it. Outside edit mode,
 * killing an enemy drops a coin and adds an explosion and firework.
 */
using Box2D.Physics;
using GameStateManagement;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class EnemyObject : ModelObject
    {
        /// <summary>
        /// Seconds accumulated since Reset, added in every Update.
        /// </summary>
        protected float shotCount;
        protected float searchCount;
        protected float searchRate;
        protected bool shooting;

        protected float maxAcc;
        protected float acc;
        protected int targetPlayer;

        public Color skidColour = Color.Black;

        /// <summary>
        /// Returned by AttackTest; subclasses clear it to stop the enemy from attacking.
        /// </summary>
        protected bool functioning = true;


        public EnemyObject(Vector2 size, float rotZ, int subType, Matrix[] bones)
            : base(size, subType, bones, false, true)
        {
            maxLife = 1;
            aniRate = 0.5f;
            hasDeathSound = true;
            doRotation = false;
            bumpable = false;
            this.rotZ = rotZ;
            body.rotation = MathHelper.ToRadians(rotZ);
            // Next(3) yields 0 to 2, so the technique is one of 1, 2 or 3.
            shaderTechnique = 1 + ScreenManager.colMan.rand.Next(3);
        }

        /// <summary>
        /// Counters are cleared before the base reset, which always runs as a full reset.
        /// </summary>
        public void Reset(float x, float y, float z, float rand)
        {
            shotCount = 0;
            searchCount = 0;
            searchRate = 1f;
            shooting = false;
            base.Reset(x, y, z, true, rand);
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            shotCount += deltaTime;
            base.Update(deltaTime, decel, objNumber);
        }

        public override void HitBullet(BaseObject source)
        {
            // Grows the target size by a quarter, so a size of 4 gives 5.
            tSize = size + size / 4;
            frame = 3;

            // Only hits from a player reach the base handling; other sources just get the size
            // change and the firework.
            if (source as PlayerObject != null)
            {
                base.HitBullet(source);
            }

            ScreenManager.colMan.particles.NewFirework(position);
        }

        protected int FindClosestPlayer(ref CollectionManager colMan)
        {
            return colMan.players.FindClosest(x, y, null);
        }

        public override void kill()
        {
            // In edit mode, killing an enemy drops no coin and spawns no effects.
            if (!ScreenManager.colMan.InEditMode)
            {
                ScreenManager.colMan.collectibles.New(x, y, z, CollectibleType.coin, true);
                ScreenManager.colMan.booms.New(3f, position.X, position.Y, position.Z);
                ScreenManager.colMan.particles.NewFirework(position);
            }
            base.kill();
        }

        public override bool AttackTest(PlayerObject player)
        {
            return functioning;
        }

        /// <summary>
        /// Ensures that the velocity supports maxVal and -maxVal
        /// </summary>
        /// <param name="vel">the velocity to compare</param>
        /// <param name="maxVal">the maximum value that should be returned or its inverse</param>
        protected float minMaxVel(float vel, float maxVal)
        {
            // Clamps to the range from -maxVal to maxVal. With maxVal 20, 25 gives 20, -30 gives
            // -20 and 5 stays 5.
            float posMaxVal = maxVal;
            float negMaxVal = -maxVal;
            if (vel > posMaxVal)
                return posMaxVal;
            if (vel < negMaxVal)
                return negMaxVal;
            return vel;
        }
    }
}
