/*
 * Configures a particle system for short-lived sparks by overriding the settings hook of the
 * ParticleSystem base; the constructor only forwards to the base.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    class SparkParticleSystem : ParticleSystem
    {
        public SparkParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "spark";

            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(1);

            // Gravity is set along negative Z only, and sizes run from 0.1 at start down to 0 at
            // the end of the one-second life.
            settings.Gravity = new Vector3(0, 0, -2);

            settings.EndVelocity = 1;

            settings.MinRotateSpeed = 50;
            settings.MaxRotateSpeed = 100;

            settings.MinStartSize = .1f;
            settings.MaxStartSize = .1f;

            settings.MinEndSize = 0;
            settings.MaxEndSize = 0;
        }
    }
}
