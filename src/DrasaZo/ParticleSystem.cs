using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// A GPU-animated 3D particle system. Each particle is a quad of four ParticleVertex entries
    /// written once when it is added; the effect moves, sizes, spins and colours it from its start
    /// values and its age, so the CPU only keeps the queues below.
    /// The particles live in a ring of MaxParticles slots, split into four queues in order:
    /// active (uploaded and drawn), new (added but not yet uploaded), free, and retired (past
    /// Duration, waiting a few frames so the GPU has finished with them before reuse).
    /// </summary>
    public abstract class ParticleSystem
    {
        ParticleSettings settings = new ParticleSettings();

        Game game;
        ContentManager content;

        Effect particleEffect;
        EffectParameter effectViewParameter;
        EffectParameter effectProjectionParameter;
        EffectParameter effectViewportScaleParameter;
        EffectParameter effectTimeParameter;

        internal ParticleVertex[] particles;

        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        internal int firstActiveParticle;
        internal int firstNewParticle;
        internal int firstFreeParticle;
        internal int firstRetiredParticle;

        /// <summary>Seconds since the system last stood empty; particles store their birth time in it.</summary>
        internal float currentTime;

        /// <summary>Counts Draw calls, to time how long a retired particle has been out of use.</summary>
        int drawCounter;

        static Random random = new Random();

        protected ParticleSystem(Game game, ContentManager content)
        {
            this.game = game;
            this.content = content;
        }

        /// <summary>
        /// Takes the subclass's settings and builds the particle array, whose corner values never
        /// change.
        /// </summary>
        public void Initialize()
        {
            InitializeSettings(settings);

            particles = new ParticleVertex[settings.MaxParticles * 4];

            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        /// <summary>
        /// Loads the effect and texture and creates the vertex and index buffers. Initialize must
        /// have run.
        /// </summary>
        public void LoadContent()
        {
            LoadParticleEffect();

            GraphicsDevice device = game.GraphicsDevice;

            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration,
                                                   settings.MaxParticles * 4, BufferUsage.WriteOnly);

            // Two triangles per quad.
            ushort[] indices = new ushort[settings.MaxParticles * 6];

            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);

                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// Every system shares the loaded effect, so each takes its own clone and fixes its
        /// settings there once.
        /// </summary>
        void LoadParticleEffect()
        {
            Effect effect = content.Load<Effect>("Shaders\\ParticleEffect");

            particleEffect = effect.Clone();

            EffectParameterCollection parameters = particleEffect.Parameters;

            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];

            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());

            parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));

            Texture2D texture = content.Load<Texture2D>(settings.TextureName);

            parameters["Texture"].SetValue(texture);
        }

        /// <summary>
        /// Ages the particles by the elapsed time and retires those past Duration.
        /// </summary>
        public void Update(float deltaTime)
        {
            currentTime += deltaTime;

            RetireActiveParticles();
            FreeRetiredParticles();

            // The clock only matters while particles are alive. Restarting it whenever the system
            // is empty keeps it small enough for float precision.
            if (firstActiveParticle == firstFreeParticle)
                currentTime = 0;

            if (firstRetiredParticle == firstActiveParticle)
                drawCounter = 0;
        }

        /// <summary>
        /// Retires particles past Duration, oldest first. One that was never uploaded (no Draw
        /// since it was added) leaves the new queue too, as there is nothing left to upload.
        /// </summary>
        void RetireActiveParticles()
        {
            float particleDuration = (float)settings.Duration.TotalSeconds;

            while (firstActiveParticle != firstFreeParticle)
            {
                float particleAge = currentTime - particles[firstActiveParticle * 4].Time;

                if (particleAge < particleDuration)
                    break;

                // The vertex time of a retired particle holds the draw count at its retirement.
                particles[firstActiveParticle * 4].Time = drawCounter;

                if (firstNewParticle == firstActiveParticle)
                {
                    firstNewParticle++;

                    if (firstNewParticle >= settings.MaxParticles)
                        firstNewParticle = 0;
                }

                firstActiveParticle++;

                if (firstActiveParticle >= settings.MaxParticles)
                    firstActiveParticle = 0;
            }
        }

        /// <summary>
        /// Frees retired particles once three frames have been drawn since they retired, as the
        /// GPU may still be reading their vertices until then.
        /// </summary>
        void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                int age = drawCounter - (int)particles[firstRetiredParticle * 4].Time;

                if (age < 3)
                    break;

                firstRetiredParticle++;

                if (firstRetiredParticle >= settings.MaxParticles)
                    firstRetiredParticle = 0;
            }
        }

        /// <summary>
        /// Draws the live particles once in each human player's viewport, with that player's
        /// camera from the collection manager.
        /// </summary>
        public void Draw()
        {
            CollectionManager colMan = ScreenManager.colMan;
            GraphicsDevice device = game.GraphicsDevice;

            if (vertexBuffer.IsContentLost)
            {
                vertexBuffer.SetData(particles);
            }

            if (firstNewParticle != firstFreeParticle)
            {
                AddNewParticlesToVertexBuffer();
            }

            if (firstActiveParticle != firstFreeParticle)
            {
                device.BlendState = settings.BlendState;
                device.DepthStencilState = DepthStencilState.DepthRead;

                effectTimeParameter.SetValue(currentTime);
                effectProjectionParameter.SetValue(colMan.activeProj);

                device.SetVertexBuffer(vertexBuffer);
                device.Indices = indexBuffer;

                for (int i = 0; i < colMan.players.InPartyHumanPlayers.Length; i++)
                {
                    device.Viewport = colMan.viewPorts[i];
                    effectViewParameter.SetValue(colMan.views[i]);

                    // Converts particle sizes into screen space for this pane's shape.
                    effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));

                    foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        if (firstActiveParticle < firstFreeParticle)
                        {
                            // The live particles are one run of the ring: one call.
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                                firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
                        }
                        else
                        {
                            // They wrap past the end of the ring: draw the tail, then the head.
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                                firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);

                            if (firstFreeParticle > 0)
                            {
                                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                                    0, firstFreeParticle * 2);
                            }
                        }
                    }
                    colMan.BatchCount++;
                }

                device.DepthStencilState = DepthStencilState.Default;
            }

            drawCounter++;
        }

        /// <summary>
        /// Uploads the new queue and makes it part of the active one.
        /// </summary>
        void AddNewParticlesToVertexBuffer()
        {
            int stride = ParticleVertex.SizeInBytes;

            if (firstNewParticle < firstFreeParticle)
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                     firstNewParticle * 4,
                                     (firstFreeParticle - firstNewParticle) * 4,
                                     stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                     firstNewParticle * 4,
                                     (settings.MaxParticles - firstNewParticle) * 4,
                                     stride, SetDataOptions.NoOverwrite);

                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particles,
                                         0, firstFreeParticle * 4,
                                         stride, SetDataOptions.NoOverwrite);
                }
            }

            firstNewParticle = firstFreeParticle;
        }

        /// <summary>
        /// Adds one particle at position. Its velocity is the given one scaled by
        /// EmitterVelocitySensitivity plus the settings' random horizontal (X/Y) and vertical (Z)
        /// parts; its colour multiplies the settings' colour. Dropped when no slot is free.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity, Color colour)
        {
            int nextFreeParticle = firstFreeParticle + 1;

            if (nextFreeParticle >= settings.MaxParticles)
                nextFreeParticle = 0;

            if (nextFreeParticle == firstRetiredParticle)
                return;

            velocity *= settings.EmitterVelocitySensitivity;

            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity,
                                                       settings.MaxHorizontalVelocity,
                                                       (float)random.NextDouble());

            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;

            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Y += horizontalVelocity * (float)Math.Sin(horizontalAngle);

            velocity.Z += MathHelper.Lerp(settings.MinVerticalVelocity,
                                          settings.MaxVerticalVelocity,
                                          (float)random.NextDouble());

            // Four random values the effect uses to pick this particle's duration, size, spin and
            // colour within the settings' ranges.
            Color randomValues = new Color((byte)random.Next(255),
                                           (byte)random.Next(255),
                                           (byte)random.Next(255),
                                           (byte)random.Next(255));

            for (int i = 0; i < 4; i++)
            {
                particles[firstFreeParticle * 4 + i].Position = position;
                particles[firstFreeParticle * 4 + i].Velocity = velocity;
                particles[firstFreeParticle * 4 + i].Random = randomValues;
                particles[firstFreeParticle * 4 + i].Time = currentTime;
                particles[firstFreeParticle * 4 + i].Color = colour;
            }

            firstFreeParticle = nextFreeParticle;
        }
    }
}
