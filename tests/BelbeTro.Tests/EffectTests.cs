using System;
using System.Runtime.CompilerServices;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Xunit;

/// <summary>
/// The effects built by the GLSL stand-in for EffectProcessor, loaded and drawn on a MonoGame device under Xvfb.
/// </summary>
public class EffectTests : IClassFixture<EffectTests.Device>, IDisposable
{
    public sealed class Device : IDisposable
    {
        public readonly Game Game = new Game();
        public readonly ContentManager Content;
        public readonly RenderTarget2D Target;
        public readonly Texture2D White;

        public Device()
        {
            var graphics = new GraphicsDeviceManager(Game) { PreferredBackBufferWidth = 320, PreferredBackBufferHeight = 180 };
            ((IGraphicsDeviceManager)graphics).CreateDevice();
            Content = new ContentManager(Game.Services);
            Target = new RenderTarget2D(Game.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
            White = new Texture2D(Game.GraphicsDevice, 2, 2);
            White.SetData(new[] { Color.White, Color.White, Color.White, Color.White });
        }

        public void Dispose()
        {
            Content.Dispose();
            Game.Dispose();
        }
    }

    private readonly Device _d;
    private readonly CollectionManager _colMan = ScreenManager.colMan;
    private GraphicsDevice G { get { return _d.Game.GraphicsDevice; } }

    public EffectTests(Device d)
    {
        _d = d;
    }

    public void Dispose()
    {
        ScreenManager.colMan = _colMan;
    }

    private enum Input { Model, Instanced, Particle, Sprite }

    private struct Particle
    {
        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;
        public Color Color;
    }

    // Every asset spelling the code loads, the techniques it picks by index, the parameters it sets (with the
    // C# type it sets them with) and the vertices it draws with.
    private static readonly (string[] Names, int Techniques, Input Input, (string, object)[] Parameters)[] Effects =
    {
        (new[] { "Content\\Shaders\\basiceffect" }, 1, Input.Model,
            new (string, object)[] { ("WorldViewProj", Matrix.Identity), ("diffuseTexture", null), ("Saturation", 1f) }),
        (new[] { "Content\\Shaders\\basiceffect2", @"content\shaders\basiceffect2" }, 1, Input.Model,
            new (string, object)[] { ("World", Matrix.Identity), ("ViewProj", Matrix.Identity), ("DiffuseTexture", null) }),
        (new[] { "Content\\Shaders\\BasicEffectWithColour" }, 1, Input.Model,
            new (string, object)[] { ("World", Matrix.Identity), ("ViewProj", Matrix.Identity), ("DiffuseTexture", null), ("Colour", Vector4.One) }),
        (new[] { "Content\\Shaders\\PerPixelToon", "content\\Shaders\\PerPixelToon" }, 5, Input.Model,
            new (string, object)[] { ("World", Matrix.Identity), ("ViewProj", Matrix.Identity), ("DiffuseTexture", null), ("CelMap", null),
                ("LightPos", Vector4.One), ("MaxHeight", 1f), ("AniVector", 0.5f), ("Saturation", 1f), ("MaskOutputColour", Vector4.One), ("IsMasked", true) }),
        (new[] { @"content\shaders\PerPixelToonBump" }, 1, Input.Model,
            new (string, object)[] { ("World", Matrix.Identity), ("ViewProj", Matrix.Identity), ("lightPos", Vector4.One), ("MaxHeight", 1), ("AniVector", 0),
                ("Saturation", 1f), ("bumpTexture", null), ("skidTexture", null), ("diffuseTexture", null), ("frictionTexture", null), ("screenWidth", 320), ("screenHeight", 180) }),
        (new[] { @"content\shaders\PerPixel" }, 1, Input.Model,
            new (string, object)[] { ("World", Matrix.Identity), ("ViewProj", Matrix.Identity), ("lightPos", Vector4.One), ("diffuseTexture", null) }),
        (new[] { "Content\\Shaders\\InstancedModelBasic" }, 1, Input.Instanced,
            new (string, object)[] { ("ViewProj", Matrix.Identity), ("DiffuseTexture", null) }),
        (new[] { "Content\\Shaders\\InstancedModelToon" }, 1, Input.Instanced,
            new (string, object)[] { ("ViewProj", Matrix.Identity), ("DiffuseTexture", null), ("CelMap", null), ("LightPos", Vector4.One), ("MaxHeight", 1f), ("AniVector", 0.5f) }),
        (new[] { "Content\\Shaders\\InstancedModelToonWithAnimation" }, 5, Input.Instanced,
            new (string, object)[] { ("ViewProj", Matrix.Identity), ("DiffuseTexture", null), ("CelMap", null), ("LightPos", Vector4.One), ("MaxHeight", 1f), ("AniVector", 0.5f) }),
        (new[] { "Content\\Shaders\\SpriteBatchMasking" }, 1, Input.Sprite, new (string, object)[0]),
        (new[] { "Content/Shaders/LomoEffect" }, 1, Input.Sprite,
            new (string, object)[] { ("GrainMap", null), ("VignettingMap", null), ("Tile", Vector2.One), ("TileOffset", Vector2.Zero) }),
        (new[] { "Content/Shaders/ParticleEffect" }, 1, Input.Particle,
            new (string, object)[] { ("View", Matrix.Identity), ("Projection", Matrix.Identity), ("ViewportScale", Vector2.One), ("CurrentTime", 1f),
                ("Duration", 2f), ("DurationRandomness", 0f), ("Gravity", Vector3.Zero), ("EndVelocity", 1f), ("MinColor", Vector4.One),
                ("MaxColor", Vector4.One), ("RotateSpeed", Vector2.Zero), ("StartSize", Vector2.One), ("EndSize", Vector2.One), ("Texture", null) }),
    };

    [Fact]
    public void EveryEffectLoadsWithItsParametersAndDrawsWithEachTechnique()
    {
        foreach (var e in Effects)
        {
            foreach (string name in e.Names)
            {
                Effect effect = _d.Content.Load<Effect>(name);
                foreach (var (parameter, value) in e.Parameters)
                {
                    EffectParameter p = effect.Parameters[parameter];
                    Assert.True(p != null, name + " lacks " + parameter);
                    switch (value ?? _d.White)
                    {
                        case Matrix m: p.SetValue(m); break;
                        case Vector4 v4: p.SetValue(v4); break;
                        case Vector3 v3: p.SetValue(v3); break;
                        case Vector2 v2: p.SetValue(v2); break;
                        case float f: p.SetValue(f); break;
                        case int i: p.SetValue(i); break;
                        case bool b: p.SetValue(b); break;
                        case Texture2D t: p.SetValue(t); break;
                    }
                }
                Assert.Equal(e.Techniques, effect.Techniques.Count);
                foreach (EffectTechnique technique in effect.Techniques)
                {
                    effect.CurrentTechnique = technique;
                    Draw(effect, e.Input);
                }
            }
        }
    }

    private void Draw(Effect effect, Input input)
    {
        G.SetRenderTarget(_d.Target);
        G.Clear(Color.Black);
        if (input == Input.Sprite)
        {
            var batch = new SpriteBatch(G);
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
            batch.Draw(_d.White, new Rectangle(8, 8, 48, 48), Color.White);
            batch.End();
        }
        else if (input == Input.Particle)
        {
            var decl = (VertexDeclaration)typeof(CollectionManager).Assembly.GetType("DrasaZo.ParticleVertex").GetField("VertexDeclaration").GetValue(null);
            var corners = new[] { new Short2(-1, -1), new Short2(1, -1), new Short2(1, 1), new Short2(-1, 1) };
            var particles = Array.ConvertAll(corners, c => new Particle { Corner = c, Position = Vector3.Zero, Velocity = Vector3.UnitX, Random = Color.White, Time = 0, Color = Color.White });
            var vb = new VertexBuffer(G, decl, 4, BufferUsage.WriteOnly);
            vb.SetData(particles);
            G.SetVertexBuffer(vb);
            G.Indices = QuadIndices();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                G.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 2);
            }
        }
        else
        {
            var instances = new VertexTypeInstancingData[] { new VertexTypeInstancingData { Transform = Matrix.Identity, Colour = Vector4.One, Saturation = 1 } };
            DrawQuad(effect, input == Input.Instanced ? instances : null);
        }
        G.SetRenderTarget(null);
    }

    private IndexBuffer QuadIndices()
    {
        var ib = new IndexBuffer(G, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
        ib.SetData(new short[] { 0, 1, 2, 0, 2, 3 });
        return ib;
    }

    /// <summary>
    /// An 8 x 8 quad about the model origin, facing up (+Z), bound as ModelCollection binds a mesh part, or with
    /// an instance stream as InstancedModelCollection.DrawModelHardwareInstancing binds it.
    /// </summary>
    private void DrawQuad(Effect effect, VertexTypeInstancingData[] instances)
    {
        var vb = new VertexBuffer(G, VertexPositionNormalTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
        vb.SetData(new[]
        {
            new VertexPositionNormalTexture(new Vector3(-4, -4, 0), Vector3.UnitZ, new Vector2(0, 1)),
            new VertexPositionNormalTexture(new Vector3(4, -4, 0), Vector3.UnitZ, new Vector2(1, 1)),
            new VertexPositionNormalTexture(new Vector3(4, 4, 0), Vector3.UnitZ, new Vector2(1, 0)),
            new VertexPositionNormalTexture(new Vector3(-4, 4, 0), Vector3.UnitZ, new Vector2(0, 0)),
        });
        G.RasterizerState = RasterizerState.CullNone;
        G.DepthStencilState = DepthStencilState.Default;
        G.BlendState = BlendState.AlphaBlend;
        G.Indices = QuadIndices();
        DynamicVertexBuffer instanceBuffer = null;
        if (instances == null)
        {
            G.SetVertexBuffer(vb, 0);
        }
        else
        {
            instanceBuffer = new DynamicVertexBuffer(G, VertexTypeInstancingData.VertexDeclaration, instances.Length, BufferUsage.WriteOnly);
            G.SetVertexBuffer(null);
            instanceBuffer.SetData(instances, 0, instances.Length, SetDataOptions.Discard);
            G.SetVertexBuffers(new VertexBufferBinding(vb, 0, 0), new VertexBufferBinding(instanceBuffer, 0, 1));
        }
        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            if (instances == null)
                G.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);
            else
                G.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2, instances.Length);
        }
    }

    // Looking down Z onto X right and Y up, one world unit per pixel of the 64 x 64 target, origin at its centre.
    private static readonly Matrix ViewProj = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.UnitY) * Matrix.CreateOrthographic(64, 64, 1, 20);

    private Color[] Render(Action draw)
    {
        G.SetRenderTarget(_d.Target);
        G.Clear(Color.Black);
        draw();
        G.SetRenderTarget(null);
        var pixels = new Color[64 * 64];
        _d.Target.GetData(pixels);
        return pixels;
    }

    /// <summary>
    /// The game's colMan as far as the shader wrappers read it: the cel ramp (CelMap) and the loaded ShaderManager.
    /// </summary>
    private ShaderManager Shaders()
    {
        var colMan = (CollectionManager)RuntimeHelpers.GetUninitializedObject(typeof(CollectionManager));
        colMan.toonLookup = _d.White;
        colMan.Shaders = new ShaderManager();
        colMan.Shaders.LoadContent(_d.Content);
        ScreenManager.colMan = colMan;
        return colMan.Shaders;
    }

    [Fact]
    public void ToonModelIsDrawnWhereItsWorldPutsItInItsMaskColour()
    {
        ToonShader shader = Shaders().CloneToon();
        shader.Diffuse = _d.White;
        Color[] pixels = Render(() =>
        {
            shader.Effect.CurrentTechnique = shader.Effect.Techniques[0];
            shader.MaxHeight = 1;
            shader.lightPos = new Vector4(16, 8, 10, 1);
            shader.AniVector = 0;
            shader.Saturation = 1;
            shader.MaskOutputColour = new Vector4(1, 0, 0, 1);
            shader.IsMasked = true;
            shader.World = Matrix.CreateTranslation(16, 8, 0);
            shader.ViewProj = ViewProj;
            DrawQuad(shader.Effect, null);
        });
        // World (16, 8) is pixel (48, 24); the quad covers 8 pixels around it.
        Color at = pixels[24 * 64 + 48];
        Assert.True(at.R > 150 && at.G < 40 && at.B < 40, at.ToString());
        Assert.Equal(Color.Black, pixels[24 * 64 + 55]);
        Assert.Equal(Color.Black, pixels[32 * 64 + 32]);
        Assert.Equal(Color.Black, pixels[40 * 64 + 48]);
    }

    [Fact]
    public void InstancesAreDrawnAtTheirOwnTransformsInTheirOwnColours()
    {
        InstancedToonWithAnimationShader shader = Shaders().CloneInstancedToonWithAnimation();
        shader.Diffuse = _d.White;
        var instances = new VertexTypeInstancingData[2];
        instances[0].Transform = Matrix.CreateTranslation(-16, 16, 0);
        instances[0].Colour = new Vector4(0, 1, 0, 1);
        instances[0].Saturation = 1;
        instances[1].Transform = Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(16, -16, 0);
        instances[1].Colour = new Vector4(0, 0, 1, 1);
        instances[1].Saturation = 1;
        Color[] pixels = Render(() =>
        {
            shader.Effect.CurrentTechnique = shader.Effect.Techniques[4];
            shader.AniVector = 0;
            shader.lightPos = new Vector4(0, 0, 10, 1);
            shader.MaxHeight = 1;
            shader.ViewProj = ViewProj;
            DrawQuad(shader.Effect, instances);
        });
        Color first = pixels[16 * 64 + 16], second = pixels[48 * 64 + 48];
        Assert.True(first.G > 150 && first.R < 40 && first.B < 40, first.ToString());
        Assert.True(second.B > 150 && second.R < 40 && second.G < 40, second.ToString());
        // The second instance is scaled to half: 4 pixels wide, not 8.
        Assert.Equal(Color.Black, pixels[48 * 64 + 51]);
        Assert.NotEqual(Color.Black, pixels[16 * 64 + 19]);
        Assert.Equal(Color.Black, pixels[32 * 64 + 32]);
    }
}
