/*
 * Applies one frame of driving physics to a player's cart body. It tracks grip from the ground and
 * from dirt carried on the tyres, handles sliding that stores slideCharge and releases it as a
 * forward boost, and decays a separate boostCharge. It also applies throttle, steering, drag and a
 * bias towards the nose, eases body roll toward a target, and colours the wheel trail. Fields keep
 * state between calls, such as velDiff, oldVelocity, dirtFriction, sliding and both charges, so
 * each call continues from the previous frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    public class PlayerMovement
    {
        /// <summary>
        /// To save participants from directional spinouts we can share friction with the difficulty bonus.
        /// </summary>
        public const float frictionThreshold = 0.75f;
        /// <summary>
        /// Head-shake amplitude that UpdateBoosters applies while boosting.
        /// </summary>
        private const float boostHeadShake = 0.04f;

        private bool vunerable = true;
        private bool inAir = false;
        public bool sliding = false;
        public float slideRotation = 0;
        /// <summary>
        /// Grows by 1 per second while sliding, capped at Car.slideChargeMax, and is spent as a
        /// boost after the slide ends.
        /// </summary>
        public float slideCharge = 0;
        /// <summary>
        /// Decays by 2 per second in Update and pushes the cart forward while it is positive.
        /// </summary>
        public float boostCharge = 0;
        public float friction = 0;
        public float groundFriction = 0;
        /// <summary>
        /// Blend factor from skidColour toward brown for the wheel trail.
        /// </summary>
        public float dirtOnTyres = 0;
        public float dirtFriction = 0;
        public bool IsBoosting = false;

        public float Throttle = 0;
        public float Steering = 0;
        private Vector4 skidColour;
        private Vector2 velDiff = Vector2.Zero;
        public float vel = 0;
        public Vector2 oldVelocity = new Vector2();
        public Vector4 brown = new Vector4(0.5f, 0.25f, 0, 1);
        public Vector4 black = new Vector4(0, 0, 0, 1);
        Vector4 grey = new Vector4(0.5f, 0.5f, 0.5f, 1);

        public PlayerCar carDet = new PlayerCar();
        public PlayerMovement()
        {
            skidColour = grey;
        }

        public void Update(PlayerObject player, PlayerInput input, float deltaTime)
        {
            // Grip values are only refreshed on the ground; in the air the previous friction stays
            // in use.
            inAir = player.z > 0.01f;
            if (!inAir)
            {
                // Work out the friction modifier momentum of the cart based on the background we are travelling on.
                // First get the ground friction - how fast is our dirt build up on our tyres?
                groundFriction = ScreenManager.colMan.backGround.GetFriction(new Vector2(player.x, player.y));
                // On low-grip ground, dirtFriction drops at once to the lowest ground value seen.
                if (groundFriction < frictionThreshold)
                {
                    dirtOnTyres = 1;
                    if (groundFriction < dirtFriction)
                    {
                        dirtFriction = groundFriction;
                    }
                }

                // Get the grip decrease from the dirt on our tyres.
                // We have a friction threshold that happens when grip is lower.
                dirtOnTyres = dirtFriction < frictionThreshold ? frictionThreshold - dirtFriction : 0;

                // Our friction is the tyre build up from stodgy background
                // combined with the amount of grip thats left 
                //(carDet.tyreGrip related to frictionThresh)
                friction = dirtFriction + player.Car.tyreGrip;
                // dirtFriction recovers toward groundFriction at 10% of the gap per second. A gap
                // of 0.5 at deltaTime 0.016 closes by only 0.0008, so grip falls at once but
                // returns slowly. A dirtFriction of 0.5 gives dirtOnTyres 0.25.
                dirtFriction += (groundFriction - dirtFriction) * deltaTime * 0.1f;
            }
            float sin = (float)Math.Sin(player.body.rotation);
            float cos = (float)Math.Cos(player.body.rotation);

            vel = player.body.velocity.Length();

            // A NaN length would spread through every velocity term below, so it is treated as
            // standing still.
            if (float.IsNaN(vel))
            {
                vel = 0;
            }

            // Projects speed onto the cart's facing using the angle difference in degrees: full
            // speed when moving along rotZ, about 0 when moving sideways, negative when moving
            // backwards.
            float forwardVel = (float)Math.Cos(MathHelper.ToRadians(PooMath.Vector2Angle(player.body.velocity) - player.rotZ)) * vel;

            // velDiff still holds the change measured on the previous frame.
            float velDifLenSqr = Math.Abs(velDiff.LengthSquared());

            // A quick soft collision detector based on a very sudden change of velocity;
            // it locks the throttle so you don't speed off again.
            if (velDifLenSqr > 50)
            {
                // After a sudden jolt, throttle is capped by forward speed: forwardVel 20 allows
                // at most 2.
                float maxThrottle = forwardVel / 10;

                if (Throttle > maxThrottle)
                {
                    Throttle = maxThrottle;
                }
            }

            // Steering is kept for other code to read; the physics below uses input.tX directly.
            Steering = input.tX;
            IsBoosting = false;

            float boost;

            // A slide needs shoot3 held with forward stick above 0.5; otherwise any slide ends.
            if (input.shoot3 == true && input.tY > 0.5f)
            {
                // The slide hint is cleared once the player uses a slide.
                if (player.ControlHint == ControlHint.Slide)
                {
                    player.SetHint(ControlHint.None);
                }

                // is it a new slide?
                if (!sliding && input.tX != 0 && player.position.Z == 0)
                {
                    // yes
                    // set per frame data. We use this as a threshold for avoiding super sharp turns off the line
                    sliding = true;
                    // Starting a slide resets the player's slideTimeout.
                    player.slideTimeout = 0;
                    // Skid sound only plays on ground with grip above the threshold.
                    if (groundFriction > frictionThreshold)
                    {
                        PlaySkid(player);
                    }
                    skidColour = black;

                    // The sign of tX picks the slide direction; tX is non-zero here because of the
                    // start condition.
                    if (input.tX > 0)
                    {
                        slideRotation = player.Car.slideTurningDelta;
                    }
                    else if (input.tX < 0)
                    {
                        slideRotation = -player.Car.slideTurningDelta;
                    }
                }
                else
                {
                    // no
                    // if we are sliding, then right the slide shuffle
                    if (sliding)
                    {
                        slideCharge += deltaTime;

                        if (slideCharge > player.Car.slideChargeMax)
                        {
                            slideCharge = player.Car.slideChargeMax;
                        }

                        // Spin follows the slide direction plus the stick: slideRotation 2 with tX
                        // 1 lowers angularVelocity by 7 × deltaTime.
                        player.body.angularVelocity -= (slideRotation + input.tX * 5) * deltaTime;

                        // The skid keeps sounding only on grippy ground with the cart on the
                        // floor; otherwise it is paused.
                        if (groundFriction > frictionThreshold && player.position.Z == 0)
                        {
                            PlaySkid(player);
                        }
                        else
                        {
                            if (player.skidSound.IsPlaying)
                            {
                                player.skidSound.Pause();
                            }
                        }
                    }
                    else
                    {
                        // not sliding, so no shuffle
                        DoSteering(player, input, deltaTime, forwardVel);
                    }
                }
            }
            else
            {
                // Releasing the slide clears its state first, so the charge is spent below as a
                // boost on this same frame.
                if (sliding)
                {
                    slideRotation = 0;
                    sliding = false;
                    skidColour = grey;

                    if (player.skidSound.IsPlaying)
                    {
                        player.skidSound.Pause();
                    }
                    // The charge cue is only for a living human player who stored some charge.
                    if (player.controlType.IsHuman && slideCharge > 0 && player.life > 0)
                    {
                        ScreenManager.colMan.audioManager.Play3DCue(SoundCue.ChargeBoost, player);
                    };
                }

                DoSteering(player, input, deltaTime, forwardVel);

                if (slideCharge > 0)
                {
                    IsBoosting = true;
                    boost = 25;

                    // Pushes along the facing direction (-sin, cos) at 25 × slideCharge per
                    // second.
                    player.body.velocity.X -= sin * slideCharge * boost * deltaTime;
                    player.body.velocity.Y += cos * slideCharge * boost * deltaTime;

                    // Drains at slideChargeMax per second, so a charge c lasts c / slideChargeMax
                    // seconds: one second of sliding with a max of 2 boosts for 0.5 s.
                    slideCharge -= deltaTime * player.Car.slideChargeMax;
                    player.stats.boostTime += deltaTime;
                }
            }

            // Clamped at 0; while it stays positive, this adds a push like the slide boost.
            boostCharge -= deltaTime * 2;

            if (boostCharge < 0)
            {
                boostCharge = 0;
            }
            else
            {
                IsBoosting = true;
                boost = 25;

                player.body.velocity.X -= sin * boostCharge * boost * deltaTime;
                player.body.velocity.Y += cos * boostCharge * boost * deltaTime;
            }

            // Runs after both boost sources, so IsBoosting is final for this frame.
            UpdateBoosters(player, deltaTime);

            // Spin is limited only in the direction being steered, to ±Car.rotMaxAcc.
            if (input.tX > 0)
            {
                DoRight(player, deltaTime);
            }
            if (input.tX < 0)
            {
                DoLeft(player, deltaTime);
            }

            // Throttle, drive and drag only act when position.Z is exactly 0.
            if (player.position.Z == 0)
            {
                Throttle += input.tY * deltaTime;

                if (input.tY > 0)
                {
                    // Throttle is clamped to ±CCClassDelta in the direction being pushed.
                    if (Throttle > ScreenManager.colMan.options.CCClassDelta)
                    {
                        Throttle = ScreenManager.colMan.options.CCClassDelta;
                    }
                }
                else if (input.tY < 0)
                {
                    if (Throttle < -ScreenManager.colMan.options.CCClassDelta)
                    {
                        Throttle = -ScreenManager.colMan.options.CCClassDelta;
                    }
                }
                else
                {
                    // To stop silly races, lets burn off some Throttle between throttle pushes.
                    Throttle -= Throttle * deltaTime / 4;
                }

                // Drive force follows the facing and is scaled by acceleration, throttle and
                // friction, so dirty tyres accelerate more weakly.
                player.body.velocity.X -= sin * player.Car.acc * Throttle * friction * deltaTime;
                player.body.velocity.Y += cos * player.Car.acc * Throttle * friction * deltaTime;

                // Drag removes decel × friction of the velocity per second.
                player.body.velocity.X -= player.body.velocity.X * deltaTime * player.Car.decel * friction;
                player.body.velocity.Y -= player.body.velocity.Y * deltaTime * player.Car.decel * friction;

                // Force the nose of the cart up!
                player.body.velocity.X -= (sin * vel) * player.Car.velBias * friction * deltaTime;
                player.body.velocity.Y += (cos * vel) * player.Car.velBias * friction * deltaTime;
            }

            // Measured after all changes this frame; it feeds the roll below and the jolt check on
            // the next frame.
            velDiff = player.body.velocity - oldVelocity;
            // A podded cart tilts from its spin; otherwise the tilt comes from the velocity change
            // times bodyRoll, with both clamped to ±10.
            if (player.IsPodded)
            {
                player.targetRotX = 0;
                player.targetRotY = -minMaxVel(player.body.angularVelocity)*20;
            }
            else
            {
                player.targetRotX = minMaxVel(velDiff.X * player.Car.bodyRoll);
                player.targetRotY = minMaxVel(velDiff.Y * player.Car.bodyRoll);
            }
            // The tilt eases toward its target at 10 × deltaTime per frame.
            player.rotX += (player.targetRotX - player.rotX) * deltaTime * 10;
            player.rotY += (player.targetRotY - player.rotY) * deltaTime * 10;

            oldVelocity = player.body.velocity;

            // Spin decays by rotDecel per second.
            player.body.angularVelocity -= player.body.angularVelocity * deltaTime * player.Car.rotDecel;

            float vel2 = player.body.velocity.LengthSquared();

            // Adds squared speed each frame.
            player.stats.totalVelocity += vel2;

            player.wheels.UpdateRotations(deltaTime, vel, input.tX);

            if (ScreenManager.colMan.options.GameType != GameType.Battle)
            {
                // Trail colour blends from skidColour toward brown by dirtOnTyres; Battle games
                // skip this.
                player.wheels.trailColour = new Color(Vector4.Lerp(skidColour, brown, dirtOnTyres));
            }
        }

        private static void PlaySkid(PlayerObject player)
        {
            // Only human-driven carts play skid sounds.
            if (player.controlType.IsHuman)
            {
                if (!player.skidSound.IsPlaying)
                {
                    player.skidSound.Play();
                }
                else if (player.skidSound.IsPaused)
                {
                    player.skidSound.Resume();
                }
            }
        }

        public void UpdateBoosters(PlayerObject player, float deltaTime)
        {
            if (IsBoosting && player.IsVisible)
            {
                player.headShakeHighFreq = boostHeadShake;
            }
            else
            {
                player.headShakeHighFreq = 0;
            }
        }

        private static void DoSteering(PlayerObject player, PlayerInput input, float deltaTime, float forwardVel)
        {
            // We need to limit the turning rate at the lower spped.
            float maxAcc = 8;
            // Steering strength grows with forward speed, capped at 8: forwardVel 4 gives 0.5, and
            // reversing flips the steering direction.
            float forwardBonus = (forwardVel > maxAcc ? maxAcc : forwardVel < -maxAcc ? -maxAcc : forwardVel) / maxAcc;
            float wobblyCart = player.Car.rotAcc;
            player.body.angularVelocity -= wobblyCart * input.tX *forwardBonus* deltaTime;
        }

        /// <summary>
        /// Clamps to the range -10 to 10.
        /// </summary>
        float minMaxVel(float p)
        {
            if (p > 10)
                return 10;

            if (p < -10)
                return -10;

            return p;
        }

        private void DoRight(PlayerObject player, float deltaTime)
        {
            // When steering right, angularVelocity is held at or above -rotMaxAcc.
            if (player.body.angularVelocity < -player.Car.rotMaxAcc)
            {
                player.body.angularVelocity = -player.Car.rotMaxAcc;
            }
        }

        private void DoLeft(PlayerObject player, float deltaTime)
        {
            if (player.body.angularVelocity > player.Car.rotMaxAcc)
            {
                player.body.angularVelocity = player.Car.rotMaxAcc;
            }
        }
    }
}
