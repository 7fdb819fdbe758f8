using System;
using DrasaZo;
using Microsoft.Xna.Framework;
using Xunit;

namespace BelbeTro.Tests
{
    /// <summary>
    /// The particle bookkeeping of ParticleSystem and ParticleEmitter. It needs no content or
    /// device: only LoadContent and Draw touch those.
    /// </summary>
    public class ParticleTests
    {
        static int Live(ParticleSystem system)
        {
            return system.firstFreeParticle - system.firstActiveParticle;
        }

        [Fact]
        public void ParticlesAreAddedAgedAndRetiredByUpdate()
        {
            // Dirt lives 0.75 s and keeps the colour it is given.
            ParticleSystem dirt = new DirtParticleSystem(null, null);
            dirt.Initialize();
            Color ground = new Color(120, 80, 40);

            for (int i = 0; i < 3; i++)
                dirt.AddParticle(new Vector3(1, 2, 0), Vector3.Zero, ground);
            Assert.Equal(3, Live(dirt));
            Assert.Equal(ground, dirt.particles[0].Color);
            Assert.Equal(new Vector3(1, 2, 0), dirt.particles[8].Position);

            dirt.Update(0.5f);
            Assert.Equal(3, Live(dirt));
            dirt.AddParticle(Vector3.Zero, Vector3.Zero, ground);
            Assert.Equal(0.5f, dirt.particles[12].Time);

            // At 0.8 s the first three are past their duration, the fourth is 0.3 s old.
            dirt.Update(0.3f);
            Assert.Equal(1, Live(dirt));
            Assert.Equal(3, dirt.firstActiveParticle);
            Assert.Equal(0, dirt.firstRetiredParticle);

            // Once all have retired the system's clock restarts.
            dirt.Update(0.5f);
            Assert.Equal(0, Live(dirt));
            Assert.Equal(0f, dirt.currentTime);
        }

        [Fact]
        public void AFullSystemDropsNewParticles()
        {
            ParticleSystem dirt = new DirtParticleSystem(null, null);
            dirt.Initialize();

            // One slot of the 2000 always stays free, to tell a full ring from an empty one.
            for (int i = 0; i < 2100; i++)
                dirt.AddParticle(Vector3.Zero, Vector3.Zero, Color.White);
            Assert.Equal(1999, Live(dirt));

            // Retired particles only become free after three drawn frames, so none come back yet.
            dirt.Update(1f);
            dirt.AddParticle(Vector3.Zero, Vector3.Zero, Color.White);
            Assert.Equal(1999, dirt.firstFreeParticle);
            Assert.Equal(dirt.firstFreeParticle, dirt.firstActiveParticle);
        }

        [Fact]
        public void AnEmitterLaysParticlesAlongItsPathAtItsRate()
        {
            ParticleSystem trail = new ProjectileTrailParticleSystem(null, null);
            trail.Initialize();
            ParticleEmitter emitter = new ParticleEmitter(trail, 100, Vector3.Zero);

            // 0.105 s at 100 a second: ten particles, one every 1.05 units of the 10.5 moved.
            emitter.Update(0.105f, new Vector3(10.5f, 0, 0));
            Assert.Equal(10, Live(trail));
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(i + 1, trail.particles[i * 4].Position.X, 3);
                // A tenth of the emitter's 100 units a second, plus at most 0.2 of drift.
                Assert.InRange(trail.particles[i * 4].Velocity.X, 9.8f, 10.2f);
            }

            // Stopped, it emits nothing and owes nothing when restarted.
            emitter.ParticlesPerSecond = 0;
            emitter.Update(1f, new Vector3(20, 0, 0));
            Assert.Equal(10, Live(trail));
            emitter.ParticlesPerSecond = 100;
            emitter.Update(0.105f, new Vector3(30.5f, 0, 0));
            Assert.Equal(20, Live(trail));
            Assert.Equal(21, trail.particles[10 * 4].Position.X, 3);
        }
    }
}
