/*
 * During a race, this enemy seeks the closest player. When the player is inside a square vision
 * box, it turns the short way toward them and thrusts forward with its own damping. Hitting a
 * player disables it and restarts a timer. Update counts that timer outside the chase branch and
 * re-enables the enemy after one second. It always applies light drag, tilts its model from the
 * change in velocity, and leaves a skid mark. Wall hits reverse its heading, at most once every
 * two seconds.
 */
using System;
using System.Linq;
using Box2D.Physics;
using GameStateManagement;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class EnemySeeker : EnemyObject
    {
        /// <summary>
        /// Index into the players list from GetTarget; -1 means none.
        /// </summary>
        protected int target;

        protected bool lockY = false;

        
        /// <summary>
        /// Half-width of the square detection box in world units.
        /// </summary>
        protected float vision = 15;
        protected float rotDelta = 18f;
        protected float speed = 150;
        protected float deceleration = 5;
        /// <summary>
        /// Seconds since the last wall flip; HitWall resets it.
        /// </summary>
        protected float turnFlipCount = 0;
        /// <summary>
        /// Seconds spent disabled; the enemy resumes once it passes 1.
        /// </summary>
        protected float functioningCount =  0;
        

        public float targetRotX = 0;
        public float targetRotY = 0;

        public EnemySeeker(Vector2 size, float rotZ, int enemyType, bool lockY, Matrix[] bones)
            :base(size, rotZ, enemyType, bones)
        {
            maxAcc = 5;
            acc = 5;
            bumpable = true;
            doRotation = true;
            this.lockY = lockY;
        }

        public override void Update(float deltaTime, float decel, int objNumber)
        {
            

            // Outside a race, or while disabled, the else branch counts up and can switch the
            // enemy back on.
            if (ScreenManager.colMan.options.State == GameState.Race && functioning)
            {
                GetTarget();
                if (target > -1)
                {
                    float targetX = ScreenManager.colMan.players.objects[target].x;
                    float targetY = ScreenManager.colMan.players.objects[target].y;
                    float xDist = Math.Abs(x - targetX);
                    float yDist = Math.Abs(y - targetY);
                    // The test is per axis, a box rather than a circle, so a player 14 units away
                    // on both axes is still seen.
                    if (xDist < vision && yDist < vision)
                    {
                        Vector2 point1 = new Vector2(x, y);
                        Vector2 point2 = new Vector2(ScreenManager.colMan.players.objects[target].x, ScreenManager.colMan.players.objects[target].y);
                        // Heading in degrees from the arctangent of dx over dy, shifted when the
                        // target is not below. For the enemy at (0,0) and the target at (1,1),
                        // atan(1) is 45, which negated gives -45, the shift gives -225, and
                        // wrapping gives 135.
                        float angle = -MathHelper.ToDegrees((float)Math.Atan((point1.X - point2.X) / (point1.Y - point2.Y)));
                        if (point2.Y >= point1.Y)
                            angle -= 180;

                        while (angle > 360)
                            angle -= 360;
                        while (angle < 0)
                            angle += 360;
                        // Picks the shorter turn. With rotZ at 10 and the angle at 350 the gap is
                        // 340, so the angle becomes -10 and the enemy turns in the negative
                        // direction.
                        if (Math.Abs(rotZ - angle) > 180)
                        {
                            if (rotZ < angle)
                                angle -= 360;
                            else
                                angle += 360;
                        }
                        if (angle > rotZ)
                        {
                            body.angularVelocity += rotDelta * deltaTime;
                        }
                        else
                        {
                            body.angularVelocity -= rotDelta * deltaTime;
                        }

                        // Thrust along the facing. Against the damping of 5 it settles near speed
                        // / deceleration, which is 30 with the defaults.
                        var sine = (float)Math.Sin(body.rotation);
                        var cos = (float)Math.Cos(body.rotation);

                        body.velocity.X += sine * speed * deltaTime;
                        body.velocity.Y -= cos * speed * deltaTime;

                        body.velocity.X -= body.velocity.X * deltaTime * deceleration;
                        body.velocity.Y -= body.velocity.Y * deltaTime * deceleration;
                        body.angularVelocity -= body.angularVelocity * deltaTime * deceleration;
                    }
                }
            }
            else
            {
                functioningCount += deltaTime;
                if (functioningCount > 1)
                    functioning = true;
            }
            // Light drag that applies every tick, even when not chasing.
            body.velocity.X -= body.velocity.X * deltaTime * 0.2f;
            body.velocity.Y -= body.velocity.Y * deltaTime * 0.2f;

            base.Update(deltaTime, decel, objNumber);
            
            //Calculate the direction the velocity changed from the previous position.
            Vector2 yE = (body.velocity - oldVelocity);
            // Tilt targets come from the change in velocity since last frame times 150, clamped to
            // 20 degrees. A change of 0.1 gives 15; a change of 0.2 gives 30, clamped to 20.
            targetRotX = minMaxVel(yE.X * 150, 20);
            targetRotY = minMaxVel(yE.Y * 150, 20);
            rotX += (targetRotX - rotX) * deltaTime * 5;
            rotY += (targetRotY - rotY) * deltaTime * 5;
            // Stored after the base update, so the next frame's difference includes physics
            // changes.
            oldVelocity = body.velocity;

            ScreenManager.colMan.backGround.AddSkid(new Skid(position, oldPos, skidColour, deltaTime));

            turnFlipCount += deltaTime;
        }

        /// <summary>
        /// Virtual so derived seekers can choose a different target; the default is the nearest
        /// player.
        /// </summary>
        public virtual void GetTarget()
        {
            target = ScreenManager.colMan.players.FindClosest(x, y, null);
        }

        public override void HitWall(Vector2 contactPos, Vector2 normal)
        {
            // The two-second gate stops repeated contacts from flipping the heading back and
            // forth.
            if(turnFlipCount > 2)
            {
                body.rotation += MathHelper.Pi;
                turnFlipCount = 0;
            }
            base.HitWall(contactPos, normal);
        }

        public override void HitPlayer(PlayerObject p)
        {
            // Stops chasing and starts the one-second recovery count.
            functioning = false;
            functioningCount = 0;
            base.HitPlayer(p);
        }

        public override Matrix Transform()
        {
            //rotate rotation matricies
            Matrix xRot = Matrix.CreateRotationY(MathHelper.ToRadians(-rotX)) * Matrix.CreateRotationX(MathHelper.ToRadians(rotY));
            Matrix mat = Matrix.CreateRotationZ(body.rotation);
            return Matrix.CreateScale(sizeX) * mat * xRot * Matrix.CreateTranslation(new Vector3(body.position.X, body.position.Y, z + 0.24f));
        }
    }
}
