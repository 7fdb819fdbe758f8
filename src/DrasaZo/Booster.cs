/*
 * Each frame, draws a car's booster and keeps its trail particles in place. The booster body is
 * scaled by boost charge and placed on the car, and a glow is added whose strength follows the
 * engine glow. While boosting, a randomly spun flame is added and the trail emitter emits;
 * otherwise the emitter is set to zero particles.
 */
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class Booster
    {
        private ParticleEmitter particles;
        private Vector3 particleOffset = new Vector3(0, -0.8f, 0);

        public Booster()
        {
            particles = GameStateManagement.ScreenManager.colMan.particles.NewProjectileTrailEmitter(Vector3.Zero);
        }

        public void Update(Matrix carBase, float engineGlow, float boostCharge,
            bool isBoosting, float deltaTime, CarDetails currentCar)
        {
            float glow = engineGlow;
            // Boost charge widens the booster in X and Z only: a charge of 3 doubles the width (1
            // + 3 / 3 = 2), and zero leaves it at 1.
            float chargeWidthScale = 1 + (boostCharge) / 3.0f;
            // Order matters: the charge scale acts in booster space first, then the car's booster
            // placement, then the car's world transform.
            Matrix boostMat = 
                Matrix.CreateScale(new Vector3(chargeWidthScale, 1, chargeWidthScale)) *
                currentCar.BoosterBaseMatrix *
                carBase;
            GameStateManagement.ScreenManager.colMan.playerDecoration.Add(boostMat,
                PlayerDecorationType.Booster, Color.White.ToVector4());

            Vector4 transGlow = new Vector4(glow, glow, glow, glow);
            GameStateManagement.ScreenManager.colMan.transDecoration.Add(boostMat,
                TransDecorationType.BoosterGlow, transGlow);

            if (isBoosting)
            {
                float flameForward = glow * 2;
                // A new random rotation about Y is picked on every call, so the flame's
                // orientation changes each frame.
                float startAngle = (float)(GameStateManagement.ScreenManager.colMan.rand.NextDouble() * MathHelper.TwoPi);
                Matrix ff = Matrix.CreateScale(flameForward, 1, flameForward) *
                    Matrix.CreateRotationY(startAngle) *
                    boostMat;
                GameStateManagement.ScreenManager.colMan.transDecoration.Add(ff, TransDecorationType.BoosterFlame,
                    Vector4.One);

                particles.ParticlesPerSecond = 50;
            }
            else
                particles.ParticlesPerSecond = 0;
             
            // The emitter is moved even when it emits nothing, so it follows the booster, sitting
            // 0.8 units below it in booster space.
            particles.Update(deltaTime,
                Vector3.Transform(particleOffset,
                boostMat));
        }
    }
}
