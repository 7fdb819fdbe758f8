/*
 * Configures a particle system for a black smoke trail: short-lived white-tinted particles that
 * drift mostly upward with little sideways spread, ignore the emitter's motion, never spin, and
 * shrink from a small random start size down to nothing.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    class BlackSmokeTrailParticleSystem : ParticleSystem
    {
        public BlackSmokeTrailParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "blacksmoke";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.DurationRandomness = 0.5f;

            // Zero sensitivity means particles take none of the emitter's velocity, so the trail
            // stays where each puff was emitted.
            settings.EmitterVelocitySensitivity = 0.0f;


            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.1f;

            settings.MinVerticalVelocity = 0.1f;
            settings.MaxVerticalVelocity = 1.5f;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.6f;

            // Both end sizes are zero, so every particle shrinks away completely over its
            // lifetime.
            settings.MinEndSize = 0f;
            settings.MaxEndSize = 0f;
        }
    }
}
