/*
 * Sets up a particle system using the "cash" texture: up to 2000 white particles living one
 * second, random velocities from -10 to 10 on both the horizontal and vertical ranges, a constant
 * (0, 0, 5) gravity, no spin, start sizes of 0.8 to 1 shrinking to zero, and alpha blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace DrasaZo
{
    class CashParticleSystem : ParticleSystem
    {
        public CashParticleSystem(Game game, ContentManager content) : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "cash";
            
            settings.MaxParticles = 2000;           

            settings.Duration = TimeSpan.FromSeconds(1);

            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            settings.Gravity = new Vector3(0, 0, 5);

            // Zero means particles take none of the emitter's own velocity.
            settings.EmitterVelocitySensitivity = 0;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = .8f;
            settings.MaxStartSize = 1;

            settings.MinEndSize = 0;
            settings.MaxEndSize = 0;

            settings.BlendState = BlendState.AlphaBlend;
        }
    }
}
