/*
 * Sets up a white road-smoke trail of at most 5000 particles. Each particle lives 1.5 seconds with
 * 0.5 duration randomness and ignores the emitter's velocity. Particles drift only sideways at up
 * to 0.1, never rotate, and start between 0.1 and 0.5 in size before shrinking to zero.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#endregion

namespace DrasaZo
{
    /// <summary>
    /// Custom particle system for creating a short trail of smoke
    /// along the road.
    /// </summary>
    class RoadSmokeTrailParticleSystem : ParticleSystem
    {
        public RoadSmokeTrailParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }


        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "roadsmoke";

            settings.MaxParticles = 5000;

            settings.Duration = TimeSpan.FromSeconds(1.5f);

            settings.DurationRandomness = 0.5f;

            settings.EmitterVelocitySensitivity = 0.0f;

            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 0.1f;

            settings.MinVerticalVelocity = 0.0f;
            settings.MaxVerticalVelocity = 0.0f;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.5f;

            settings.MinEndSize = 0f;
            settings.MaxEndSize = 0f;
        }
    }
}
