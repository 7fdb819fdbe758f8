/*
 * Configures a one-second particle burst. White, non-rotating particles spread both ways on both
 * axes and are pushed along positive Z by gravity. They slow to a stop by the end of their life,
 * shrink from about size 2 to nothing, and are drawn with alpha blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;

namespace DrasaZo
{
    class QuestionmarkParticleSystem : ParticleSystem
    {
        public QuestionmarkParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Random";

            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(1);

            settings.MinHorizontalVelocity = -15;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;

            // Gravity acts along Z here rather than Y.
            settings.Gravity = new Vector3(0, 0, 5);
            settings.EndVelocity = 0;

            // Particles take none of the emitter's motion, so the burst spreads only from its emit
            // point.
            settings.EmitterVelocitySensitivity = 0;

            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 1.8f;
            settings.MaxStartSize = 2.0f;

            settings.MinEndSize = 0;
            settings.MaxEndSize = 0;

            settings.BlendState = BlendState.AlphaBlend;
        }
    }
}
