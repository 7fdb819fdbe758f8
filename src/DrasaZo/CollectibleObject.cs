/*
 * Collectibles slow down on their own, then on player contact apply their reward by type and
 * remove themselves. A coin adds score and currency and plays effects. A truffle passes truffle
 * ownership to the touching player and alerts each active truffle hunter. A bullet hit adds a
 * firework before the base hit handling runs.
 */
using System;
using Box2D.Physics;
using GameStateManagement;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// The class used for all collectible items
    /// </summary>
    public class CollectibleObject : ModelObject
    {

        public CollectibleObject(float size, int subType, Matrix[] bones)
            : base(new Vector2(size), subType, bones, false, true)
        {
            maxLife = 1;
            hasDeathSound = false;

            //physical properties
            doRotation = true;
            DoesGravity = true;
            isMasked = false;

            shaderTechnique = 1;
        }

        /// <summary>
        /// update the object
        /// </summary>
        /// <param name="deltaTime">the time in seconds since the game was last updated</param>
        /// <param name="decel">the process deceleration based on delta time</param>
        public override void Update(float deltaTime, float decel, int objNumber)
        {
            //update velocity with deceleration
            body.velocity -= body.velocity * deltaTime;
            // Both axes must be under 0.01 before the item snaps to a full stop; this keeps tiny
            // drift from lasting forever.
            if (Math.Abs(body.velocity.X) < 0.01f && Math.Abs(body.velocity.Y) < 0.01f)
            {
                body.velocity.X = 0;
                body.velocity.Y = 0;
            }

            base.Update(deltaTime, decel, objNumber);
        }

        public override void HitPlayer(PlayerObject player)
        {
            // The stored sub type is read as a collectible kind; types not listed here award
            // nothing but are still killed below.
            switch ((CollectibleType)subType)
            {
                case CollectibleType.coin:
                    {
                        // Score and effects apply only when life is above -1.
                        if (life > -1)
                        {
                            ScreenManager.colMan.players.AddScore(body.position.X, body.position.Y, 10, body.playerNumber);
                            player.AddGaldalor(1);
                            ScreenManager.colMan.particles.NewCashPoof(position);
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.PickupCoin, this);
                        }
                        break;
                    }
                case CollectibleType.Truffle:
                    {
                        // Records who now carries the truffle, then plays the pickup cue on each
                        // active truffle-hunting enemy.
                        ScreenManager.colMan.players.PlayerWithTruffle = player.pNumber;
                        ScreenManager.colMan.audioManager.Play3DCue(SoundCue.TruffleTransfer, player);
                        foreach(EnemyObject e in ScreenManager.colMan.enemies.ActiveTruffleHunters)
                            ScreenManager.colMan.audioManager.Play3DCue(SoundCue.PickupTruffle, e);
                        ScreenManager.colMan.particles.NewDirtPoof(position);
                        player.SetHint(ControlHint.Pigs);
                        break;
                    }


            }
            // Runs for every type, so each pickup is removed after any contact.
            kill();
        }

        public override void HitBullet(BaseObject source)
        {
            ScreenManager.colMan.particles.NewFirework(position);
            base.HitBullet(source);
        }
    }
}
