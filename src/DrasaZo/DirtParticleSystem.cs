using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DrasaZo
{
    /// <summary>
    /// Clods thrown up by karts skidding on loose ground. Their colour is the ground's, passed
    /// in by NewDirt, so they keep it: MinColor and MaxColor are white.
    /// </summary>
    class DirtParticleSystem : ParticleSystem
    {
        public DirtParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "dirt";

            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(0.75);

            settings.DurationRandomness = 0.5f;

            settings.MinHorizontalVelocity = 0.2f;
            settings.MaxHorizontalVelocity = 1.0f;

            // Thrown up along Z, then pulled back down onto the track.
            settings.MinVerticalVelocity = 1.5f;
            settings.MaxVerticalVelocity = 3.0f;

            settings.Gravity = new Vector3(0, 0, -8);

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -3;
            settings.MaxRotateSpeed = 3;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.2f;

            settings.MinEndSize = 0.05f;
            settings.MaxEndSize = 0.1f;
        }
    }
}
