using Microsoft.Xna.Framework;

namespace DrasaZo
{
    /// <summary>
    /// Leaves a steady trail of particles behind a moving object: each Update spreads the
    /// particles due at the current rate evenly along the path from the last position to the new
    /// one, each moving with the emitter's velocity (scaled by the system's sensitivity).
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        Vector3 previousPosition;
        float timeLeftOver;

        /// <summary>Emission rate; 0 stops the trail without losing the emitter's position.</summary>
        public float ParticlesPerSecond;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            ParticlesPerSecond = particlesPerSecond;
            previousPosition = initialPosition;
        }

        public void Update(float deltaTime, Vector3 newPosition)
        {
            if (deltaTime > 0)
            {
                if (ParticlesPerSecond > 0)
                {
                    float timeBetweenParticles = 1.0f / ParticlesPerSecond;
                    Vector3 velocity = (newPosition - previousPosition) / deltaTime;

                    // The time carried over from the last frame counts towards the first
                    // particle of this one, so the spacing stays even across frames.
                    float timeToSpend = timeLeftOver + deltaTime;
                    float currentTime = -timeLeftOver;

                    while (timeToSpend > timeBetweenParticles)
                    {
                        currentTime += timeBetweenParticles;
                        timeToSpend -= timeBetweenParticles;

                        float mu = currentTime / deltaTime;
                        Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu);
                        particleSystem.AddParticle(position, velocity, Color.White);
                    }

                    timeLeftOver = timeToSpend;
                }
                else
                {
                    // Nothing is owed while stopped, so a restart does not burst.
                    timeLeftOver = 0;
                }
            }

            previousPosition = newPosition;
        }
    }
}
