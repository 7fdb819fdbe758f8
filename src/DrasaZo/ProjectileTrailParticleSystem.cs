using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    /// <summary>
    /// Smoke trails behind rockets, heat seekers, flares and boosting karts, and the puffs of
    /// NewStar. Puffs drift a little, spin and grow as they fade.
    /// </summary>
    class ProjectileTrailParticleSystem : ParticleSystem
    {
        public ProjectileTrailParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            // Emitters run at 50 to 100 particles a second, and up to 100 bullets and eight
            // boosters can trail at once.
            settings.MaxParticles = 4000;

            settings.Duration = TimeSpan.FromSeconds(1);

            settings.DurationRandomness = 1.0f;

            // A tenth of the projectile's speed, so the trail lags behind it.
            settings.EmitterVelocitySensitivity = 0.1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.2f;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0.4f;

            settings.MinColor = new Color(64, 96, 128, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.3f;

            settings.MinEndSize = 0.4f;
            settings.MaxEndSize = 1.1f;
        }
    }
}
