using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// The mark of an infected kart in Infection mode: puffs left behind it that rise, turn
    /// slowly and shrink away.
    /// </summary>
    class InfectedParticleSystem : ParticleSystem
    {
        public InfectedParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "infected";

            // Eight infected karts at 50 a second for up to 1.5 seconds each.
            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.DurationRandomness = 0.5f;

            // The puffs stay where they were left rather than following the kart.
            settings.EmitterVelocitySensitivity = 0;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.3f;

            settings.MinVerticalVelocity = 0.3f;
            settings.MaxVerticalVelocity = 1.0f;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.3f;
            settings.MaxStartSize = 0.5f;

            settings.MinEndSize = 0;
            settings.MaxEndSize = 0.1f;

            settings.BlendState = BlendState.AlphaBlend;
        }
    }
}
