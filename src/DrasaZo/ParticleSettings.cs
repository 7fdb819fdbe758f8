using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// The look and behaviour of one particle system, filled by its InitializeSettings. Fields a
    /// system leaves alone keep the defaults below.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>Texture asset, loaded through the system's ContentManager.</summary>
        public string TextureName = null;

        /// <summary>The most particles alive at once; more are dropped until some retire.</summary>
        public int MaxParticles = 100;

        /// <summary>How long each particle lives.</summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// 0 gives every particle the full Duration; above 0 a particle's life is shortened at
        /// random, to as little as Duration / (1 + DurationRandomness).
        /// </summary>
        public float DurationRandomness = 0;

        /// <summary>How much of the velocity passed to AddParticle (an emitter's own) is kept.</summary>
        public float EmitterVelocitySensitivity = 1;

        /// <summary>Random speed added in the ground plane (X and Y), in a random direction.</summary>
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;

        /// <summary>Random speed added along Z, the world's up axis.</summary>
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;

        /// <summary>Acceleration over the particle's life.</summary>
        public Vector3 Gravity = Vector3.Zero;

        /// <summary>Fraction of its start velocity a particle has left at the end of its life.</summary>
        public float EndVelocity = 1;

        /// <summary>Each particle gets a colour between these, times the colour it was added with.</summary>
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        /// <summary>Spin in radians per second.</summary>
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;

        /// <summary>Size at birth and at death, each picked at random between its bounds.</summary>
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
