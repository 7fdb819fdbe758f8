/*
 * Configures a particle system for short bursts, leaving all simulation and drawing to the
 * ParticleSystem base. Particles use the "dirt" texture and start with random velocities between
 * -30 and 30 on both axes. They are pulled along -Z by gravity and last half a second, with at
 * most 2000 alive at once.
 */
using System;
using Box2D.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace DrasaZo
{
    class StarParticleSystem: ParticleSystem
    {
        public StarParticleSystem(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "dirt";
            settings.MaxParticles = 2000;
			settings.Duration = TimeSpan.FromSeconds(0.5);
			
			settings.MinHorizontalVelocity = -30.0f;
			settings.MaxHorizontalVelocity = 30.0f;
			settings.MinVerticalVelocity = -30.0f;
			settings.MaxVerticalVelocity = 30.0f;
			
            settings.Gravity = new Vector3(0, 0, -5);

			settings.EndVelocity = 0;
			settings.EmitterVelocitySensitivity = 0f;	
            settings.MinColor = Color.White;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            // The size goes from a start between 0.75 and 1 down to 0, so each particle shrinks
            // away by the end of its life.
            settings.MinStartSize = 0.75f;
            settings.MaxStartSize = 1;

            settings.MinEndSize = 0.0f;
            settings.MaxEndSize = 0.0f;
            settings.BlendState = BlendState.AlphaBlend;
        }
    }
}
