/*
 * Configures the particle system used for firework bursts. The star texture is drawn white and
 * alpha blended. Particles live two seconds, start with a random velocity of up to 15 on each
 * horizontal and vertical axis, fall along negative Z, and shrink to nothing. The system has no
 * behaviour of its own beyond these settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// Custom particle system for creating the firework particle effect.
    /// </summary>
    class FireWorkParticleSystem : ParticleSystem
    {
        public FireWorkParticleSystem(Game game, ContentManager content) : base(game, content)
        {
        }

        /// <summary>
        /// Set the particle settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "star";

            // Particles.NewFirework adds 500 particles per burst, so this cap holds four bursts
            // alive at once within the two-second lifetime.
            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.MinHorizontalVelocity = -15;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = -15;
            settings.MaxVerticalVelocity = 15;

            // Gravity pulls along negative Z, which is the "down" axis in this world.
            settings.Gravity = new Vector3(0, 0, -5);

            settings.EndVelocity = 0;

            // A value of zero means particles take none of the emitter's motion and keep only the
            // random spread.
            settings.EmitterVelocitySensitivity = 0.0f;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 0.45f;

            settings.MinEndSize = 0f;
            // Both end sizes are zero, so every star shrinks to nothing by the end of its two
            // seconds.
            settings.MaxEndSize = 0f;

		    settings.BlendState = BlendState.AlphaBlend;
        }
    }
}
