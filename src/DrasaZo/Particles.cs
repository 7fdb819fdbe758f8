/*
 * Owns the game's ten particle systems and gives the rest of the game one place to load, update,
 * draw and spawn effects. The constructor builds every system from the game's content manager and
 * gathers them into one array, whose order drives each loop. LoadContent has to run before Update
 * or Draw, because it initializes and loads every system. The spawn methods either add particles
 * straight into one system or return an emitter bound to one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameStateManagement;

namespace DrasaZo
{
    public class Particles
    {
        ParticleSystem fireworkParticles;
        ParticleSystem cashParticles;
        ParticleSystem questionMarkParticles;
        ParticleSystem projectileTrailParticles;
        ParticleSystem dirtParticles;
        ParticleSystem dirtPoofParticles;
        ParticleSystem sparkParticles;
        
        ParticleSystem blackSmokeParticles;
        ParticleSystem roadSmokeParticles;

        ParticleSystem infectionParticles;

        /// <summary>
        /// Iteration order for loading, updating and drawing; firework particles are drawn first
        /// and infection particles last.
        /// </summary>
        ParticleSystem[] List;

        public Particles(Game game)
        {
            fireworkParticles = new FireWorkParticleSystem(game, game.Content);
            cashParticles = new CashParticleSystem(game, game.Content);
            // dirtPoofParticles holds the star system.
            questionMarkParticles = new QuestionmarkParticleSystem(game, game.Content);
            projectileTrailParticles = new ProjectileTrailParticleSystem(game, game.Content);
            dirtParticles = new DirtParticleSystem(game, game.Content);
            sparkParticles = new SparkParticleSystem(game, game.Content);
            dirtPoofParticles = new StarParticleSystem(game, game.Content);
            blackSmokeParticles = new BlackSmokeTrailParticleSystem(game, game.Content);
            roadSmokeParticles = new RoadSmokeTrailParticleSystem(game, game.Content);
            infectionParticles = new InfectedParticleSystem(game, game.Content);

            // The array length of 10 must match the number of systems listed, or the initializer
            // will not compile.
            List = new ParticleSystem[10]
                { fireworkParticles
                , cashParticles
                , questionMarkParticles
                , projectileTrailParticles
                , dirtParticles
                , dirtPoofParticles
                , sparkParticles
                , blackSmokeParticles
                , roadSmokeParticles,
                infectionParticles
                };
        }

        public void LoadContent(ContentManager content)
        {
            // Each system is initialized before its content is loaded. The content parameter is
            // not read.
            for (int j = 0; j < List.Length; j++)
            {
                List[j].Initialize();
                List[j].LoadContent();
            }
        }

        public void Update(float deltaTime)
        {
            for (int j = 0; j < List.Length; j++)
            {
                List[j].Update(deltaTime);
            }
        }

        public void Draw()
        {
            // Sets alpha blending, default depth testing and no culling before drawing the
            // particles. Afterwards it puts the rasterizer back to counter-clockwise culling for
            // the draws that follow.
            GraphicsDevice device = ScreenManager.colMan.device;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;

            for (int j = 0; j < List.Length; j++)
            {
                List[j].Draw();
            }

            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draws every system like Draw(), but leaves device state alone and does not read view or
        /// proj.
        /// </summary>
        public void Draw(Matrix view, Matrix proj)
        {
            for (int j = 0; j < List.Length; j++)
            {
                List[j].Draw();
            }
        }

        public ParticleEmitter NewProjectileTrailEmitter(Vector3 pos)
        {
            // Every call creates a new emitter bound to the projectile trail system. The smoke and
            // infection emitters below pass 0 instead of 100 for the second argument.
            return new ParticleEmitter(projectileTrailParticles, 100f, pos);
        }

        public ParticleEmitter NewBlackSmokeEmitter(Vector3 pos)
        {
            return new ParticleEmitter(blackSmokeParticles, 0f, pos);
        }

        public ParticleEmitter NewInfectionEmitter(Vector3 pos)
        {
            return new ParticleEmitter(infectionParticles, 0f, pos);
        }

        public void NewDirt(Vector3 pos, Vector3 vel, Color c)
        {
            dirtParticles.AddParticle(pos, vel, c);
        }

        public void NewSpark(Vector3 pos, Vector3 vel)
        {
            sparkParticles.AddParticle(pos, vel, Color.White);
        }

        /// <summary>
        /// Spawns 15 sparks that share one position. X and Y velocities are each drawn from [-3, 3)
        /// and Z from [0, 4). For example, NextDouble returning 0.25 gives -3 + 6 × 0.25 = -1.5,
        /// and for Z gives 4 × 0.25 = 1, so every spark starts moving upward or flat.
        /// </summary>
        public void NewSparkPoof(Vector3 pos)
        {
            Random r = ScreenManager.colMan.rand;
            float vel = 3f;

            for (int j = 0; j < 15; j++)
            {
                sparkParticles.AddParticle(pos, new Vector3(-vel + 2 * vel * (float)r.NextDouble(), -vel + 2 * vel * (float)r.NextDouble(), 4 * (float)r.NextDouble()), Color.White);
            }
        }

        public void NewSmoke(Vector3 pos, Vector3 vel)
        {
            roadSmokeParticles.AddParticle(pos, vel, Color.White);
        }

        /// <summary>
        /// All 20 particles start at zero velocity. Any spread comes from the system's own random
        /// velocity settings.
        /// </summary>
        public void NewQuestionPoof(Vector3 pos)
        {
            for (int j = 0; j < 20; j++)
            {
                questionMarkParticles.AddParticle(pos, Vector3.Zero, Color.White);
            }
        }

        /// <summary>
        /// 500 particles with zero velocity. FireWorkParticleSystem's ±15 random velocity range
        /// scatters them into a burst.
        /// </summary>
        public void NewFirework(Vector3 pos)
        {
            for (int j = 0; j < 500; j++)
            {
                fireworkParticles.AddParticle(pos, Vector3.Zero, Color.White);
            }
        }

        public void NewDirtPoof(Vector3 pos)
        {
            for (int j = 0; j < 50; j++)
            {
                dirtPoofParticles.AddParticle(pos, Vector3.Zero, Color.White);
            }
        }

        /// <summary>
        /// Adds a single particle to the projectile trail system, not to the star system held in
        /// dirtPoofParticles.
        /// </summary>
        public void NewStar(Vector3 pos)
        {
            projectileTrailParticles.AddParticle(pos, Vector3.Zero, Color.White);
        }

        /// <summary>
        /// 50 cash particles per poof, each at zero velocity and white.
        /// </summary>
        public void NewCashPoof(Vector3 pos)
        {
            for (int j = 0; j < 50; j++)
            {
                cashParticles.AddParticle(pos, Vector3.Zero, Color.White);
            }
        }
    }
}
