/*
 * Drives every fired projectile after the shared model update, with per-type behaviour picked from
 * the sub type given at construction. Rockets thrust along their facing. Heat seekers lock onto
 * the closest player and steer toward them. Flares chase the nearest bullet. Mines coast to rest.
 * The trail emitter is only created in Reset, so Reset must run before Update for any type that
 * updates it. Rockets and heat seekers also own a looping sound; kill and StopSound release it.
 */
using System;
using System.Collections.Generic;
using Box2D.Physics;
using GameStateManagement;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace DrasaZo
{
    /// <summary>
    /// The class used for all bullets that can be fired in the
    /// game. 
    /// </summary>
    public class BulletObject : ModelObject
    {
        /// <summary>
        /// Projectile trail, created in Reset and moved each tick for rockets, heat seekers and
        /// flares.
        /// </summary>
        ParticleEmitter emitter;
        /// <summary>
        /// Passed to the closest-player search when a heat seeker picks its target.
        /// </summary>
        public BaseObject source;
        public int power = 1;
        public BulletType nativeSubType;
        public LoopingCue3D rocketSound;
        /// <summary>
        /// Index into the players list for heat seekers or the bullets list for flares; -1 means no
        /// target.
        /// </summary>
        public int target = -1;

        public float velocity = 10;

        public BulletObject(float size, int subType, Matrix[] bones)
            : base(new Vector2(size), subType, bones, false, true)
        {
            maxLife = 1;

            tSize = size;
            body.bodyType = BodyType.Bullet;
            updateLev = UpdateLevel.physics;

            DoesGravity = false;
            isMasked = false;

            nativeSubType = (BulletType)subType;

            // Only rockets and heat seekers register a looping cue; StopSound later removes it
            // from the audio manager.
            if (nativeSubType == BulletType.Rocket || nativeSubType == BulletType.HeatSeeker)
            {
                DoesGravity = false;
                rocketSound = ScreenManager.colMan.audioManager.RegisterLoopingCue("RocketRepeat", this);
            }
        }

        /// <summary>
        /// update the object
        /// </summary>
        /// <param name="deltaTime">the time in seconds since the game was last updated</param>
        /// <param name="decel">the process deceleration based on delta time</param>
        public override void Update(float deltaTime, float decel, int objNumber)
        {
            base.Update(deltaTime, decel, objNumber);

            switch (nativeSubType)
            {
                case BulletType.Rocket:
                    // Calling kill does not end this case, so the trail and thrust still run for
                    // the rest of this tick.
                    if (tickCount > 5)
                    {
                        kill();
                    }
                    emitter.Update(deltaTime, new Vector3(x, y, z + 0.4f));
                        // Thrust along the facing with no drag, so speed keeps growing by 30 per
                        // second. At rotation 0, sine is 0 and cosine is 1, so only Y gains 30 *
                        // deltaTime.
                        float rotSine = (float)Math.Sin(body.rotation);
                        float rotCos = (float)Math.Cos(body.rotation);

                        body.velocity.X -= rotSine * 30 * deltaTime;
                        body.velocity.Y += rotCos * 30 * deltaTime;
                        break;
                case BulletType.HeatSeeker:
                    if (tickCount > 5)
                    {
                        kill();
                    }
                    emitter.Update(deltaTime, new Vector3(x, y, z + 0.4f));
                    // The target is searched only while none is held, so once a player is found
                    // the seeker stays locked on them.
                    if (target == -1)
                    {
                        target = ScreenManager.colMan.players.FindClosest(x, y, source);
                    }
                    if (target > -1)
                    {
                        PlayerObject p = ScreenManager.colMan.players.objects[target] as PlayerObject;
                        // Flags the targeted player as being chased.
                        p.WarningLevel = 2;
                        float bulAngle = PooMath.AngleTo(rotZ, body.position, p.body.position);
                        // Angular velocity changes by 15 per second toward the side the target
                        // lies on; the damping below keeps the spin from building up.
                        if (bulAngle < rotZ)
                        {
                            body.angularVelocity -= 15 * deltaTime;
                        }
                        else
                        {
                            body.angularVelocity += 15 * deltaTime;
                        }
                    }

                    // Forward thrust scaled by the options' CCClassDelta.
                    float speed = 200 * ScreenManager.colMan.options.CCClassDelta;
                    rotSine = (float)Math.Sin(body.rotation);
                    rotCos = (float)Math.Cos(body.rotation);

                    body.velocity.X -= rotSine * speed * deltaTime;
                    body.velocity.Y += rotCos * speed * deltaTime;

                    // Drag of 5 per second balances the thrust at speed / 5. With CCClassDelta at
                    // 1 this settles near 40 units per second, because 200 * deltaTime equals v *
                    // deltaTime * 5 when v is 40.
                    body.velocity.X -= body.velocity.X * deltaTime * 5;
                    body.velocity.Y -= body.velocity.Y * deltaTime * 5;
                    body.angularVelocity -= body.angularVelocity * deltaTime * 5;

                    break;
                // Each tick removes deltaTime's share of velocity and spin, so the mine slows
                // smoothly toward rest.
                case BulletType.Mine:
                    //set velocity to 0
                    body.velocity -= body.velocity * deltaTime;
                    body.angularVelocity -= body.angularVelocity * deltaTime;
                    break;
                case BulletType.Flare:
                    // Flares live for a shorter tick count than rockets and heat seekers.
                    if (tickCount > 1)
                    {
                        kill();
                    }
                    emitter.Update(deltaTime, new Vector3(x, y, z + 0.75f));
                    // Unlike the heat seeker, the flare searches again every tick and passes
                    // itself so it does not pick itself.
                    target = ScreenManager.colMan.bullets.FindClosest(x, y, this);
                    if (target > -1)
                    {
                        BulletObject b = ScreenManager.colMan.bullets.objects[target] as BulletObject;
                        float bulAngle = PooMath.AngleTo(rotZ, body.position, b.body.position);
                        if (bulAngle < rotZ)
                        {
                            body.angularVelocity -= 30 * deltaTime;
                        }
                        else
                        {
                            body.angularVelocity += 30 * deltaTime;
                        }
                    }

                    speed = 600 * ScreenManager.colMan.options.CCClassDelta;
                    rotSine = (float)Math.Sin(body.rotation);
                    rotCos = (float)Math.Cos(body.rotation);

                    body.velocity.X -= rotSine * speed * deltaTime;
                    body.velocity.Y += rotCos * speed * deltaTime;

                    // Drag of 10 against a thrust of 600 gives a settling speed of 60 units per
                    // second when CCClassDelta is 1.
                    body.velocity.X -= body.velocity.X * deltaTime * 10;
                    body.velocity.Y -= body.velocity.Y * deltaTime * 10;
                    body.angularVelocity -= body.angularVelocity * deltaTime * 10;

                    break;
            }

        }

        public override void Reset(float x, float y, float z, bool fullReset, float rand)
        {
            base.Reset(x, y, z, fullReset, rand);
            // Each reset makes a fresh trail emitter at the new position.
            emitter = ScreenManager.colMan.particles.NewProjectileTrailEmitter(position);
        }

        public override void kill()
        {
            // The sound stops even when the bullet is already dead.
            StopSound();
            // The explosion and base kill happen only while life is above zero, so repeated kill
            // calls from Update do not spawn repeat booms.
            if (life > 0)
            {
                ScreenManager.colMan.booms.New(1.5f, position.X, position.Y, position.Z);
                base.kill();
            }
        }

        /// <summary>
        /// Any bullet contact destroys this bullet.
        /// </summary>
        public override void HitBullet(BaseObject source)
        {
            kill();
        }

        public void StopSound()
        {
            // When the sound is released, the field is cleared so that later calls skip it.
            if (rocketSound != null && rocketSound.Cue.IsPlaying)
            {
                rocketSound.Cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                ScreenManager.colMan.audioManager.loopingCues.Remove(rocketSound);
                rocketSound = null;
            }
        }
    }
}
