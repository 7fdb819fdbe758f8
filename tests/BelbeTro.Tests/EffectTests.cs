/*
 * Loads each shader effect under every asset spelling listed and sets each named parameter with a
 * value of the listed C# type. It then draws once per technique into a 64 x 64 target to show that
 * the technique builds and accepts that input. Two further tests read the pixels back. The toon
 * wrapper must draw a masked quad where its world matrix puts it, and the instanced animated
 * shader must place and colour each instance by its own data. Shaders() puts a partly built
 * CollectionManager into ScreenManager.colMan, and Dispose, run after each test, puts back the one
 * saved at construction.
 */
using System;
using System.Runtime.CompilerServices;
using DrasaZo;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

/// <summary>
/// The effects built by the GLSL stand-in for EffectProcessor, loaded and drawn on a MonoGame device under Xvfb.
/// </summary>
public class EffectTests : IClassFixture<EffectTests.Device>, IDisposable
{
    /// <summary>
    /// Class fixture: a colour render target with a 24-bit depth buffer, and a 2 x 2 white texture
    /// used for every texture parameter and as the sprite.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public readonly Game Game = GameRunner.Game;
        public readonly ContentManager Content;
        public readonly RenderTarget2D Target;
        public readonly Texture2D White;

        public Device()
        {
            Content = new ContentManager(Game.Services);
            Target = new RenderTarget2D(Game.GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
            White = new Texture2D(Game.GraphicsDevice, 2, 2);
            White.SetData(new[] { Color.White, Color.White, Color.White, Color.White });
        }

        public void Dispose()
        {
            // The Game stays: disposing one shuts OpenAL down for the rest of the test run.
            Content.Dispose();
        }
    }

    private readonly Device _d;
    /// <summary>
    /// Captured when the test instance is created, before Shaders() can replace it.
    /// </summary>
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

    /// <summary>
    /// Selects the vertex input Draw builds for an effect.
    /// </summary>
    private enum Input { Model, Instanced, Particle, Sprite }

    // Every asset spelling the code loads, the techniques it picks by index, the vertices it draws with and the
    // parameters it sets, each with the C# type it sets it with: m Matrix, v2/v3/v4 Vector2/3/4, f float,
    // i int, b bool, t Texture2D.
    private static readonly (string Names, int Techniques, Input Input, string Parameters)[] Effects =
    {
        ("Content\\Shaders\\basiceffect", 1, Input.Model, "WorldViewProj:m diffuseTexture:t Saturation:f"),
        ("Content\\Shaders\\basiceffect2 content\\shaders\\basiceffect2", 1, Input.Model, "World:m ViewProj:m DiffuseTexture:t"),
        ("Content\\Shaders\\BasicEffectWithColour", 1, Input.Model, "World:m ViewProj:m DiffuseTexture:t Colour:v4"),
        ("Content\\Shaders\\PerPixelToon content\\Shaders\\PerPixelToon", 5, Input.Model,
            "World:m ViewProj:m DiffuseTexture:t CelMap:t LightPos:v4 MaxHeight:f AniVector:f Saturation:f MaskOutputColour:v4 IsMasked:b"),
        ("content\\shaders\\PerPixelToonBump", 1, Input.Model, "World:m ViewProj:m lightPos:v4 MaxHeight:i AniVector:i Saturation:f " +
            "bumpTexture:t skidTexture:t diffuseTexture:t frictionTexture:t screenWidth:i screenHeight:i"),
        ("content\\shaders\\PerPixel", 1, Input.Model, "World:m ViewProj:m lightPos:v4 diffuseTexture:t"),
        ("Content\\Shaders\\InstancedModelBasic", 1, Input.Instanced, "ViewProj:m DiffuseTexture:t"),
        ("Content\\Shaders\\InstancedModelToon", 1, Input.Instanced, "ViewProj:m DiffuseTexture:t CelMap:t LightPos:v4 MaxHeight:f AniVector:f"),
        ("Content\\Shaders\\InstancedModelToonWithAnimation", 5, Input.Instanced, "ViewProj:m DiffuseTexture:t CelMap:t LightPos:v4 MaxHeight:f AniVector:f"),
        ("Content\\Shaders\\SpriteBatchMasking", 1, Input.Sprite, ""),
        ("Content/Shaders/LomoEffect", 1, Input.Sprite, "GrainMap:t VignettingMap:t Tile:v2 TileOffset:v2"),
        ("Content/Shaders/ParticleEffect", 1, Input.Particle, "View:m Projection:m ViewportScale:v2 CurrentTime:f Duration:f DurationRandomness:f " +
            "Gravity:v3 EndVelocity:f MinColor:v4 MaxColor:v4 RotateSpeed:v2 StartSize:v2 EndSize:v2 Texture:t"),
    };

    [Fact]
    public void EveryEffectLoadsWithItsParametersAndDrawsWithEachTechnique()
    {
        foreach (var e in Effects)
        {
            // Names may hold several spellings separated by spaces; each is loaded on its own.
            foreach (string name in e.Names.Split(' '))
            {
                Effect effect = _d.Content.Load<Effect>(name);
                // RemoveEmptyEntries turns an empty parameter string, as for SpriteBatchMasking,
                // into no specs at all.
                foreach (string spec in e.Parameters.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    // A spec is "name:type"; the type code chooses the value below.
                    string[] nameAndType = spec.Split(':');
                    EffectParameter p = effect.Parameters[nameAndType[0]];
                    Assert.True(p != null, name + " lacks " + nameAndType[0]);
                    // MonoGame throws InvalidCastException when the declared type does not take the value.
                    switch (nameAndType[1])
                    {
                        case "m": p.SetValue(Matrix.Identity); break;
                        case "v4": p.SetValue(Vector4.One); break;
                        case "v3": p.SetValue(Vector3.Zero); break;
                        case "v2": p.SetValue(Vector2.One); break;
                        case "f": p.SetValue(1f); break;
                        case "i": p.SetValue(1); break;
                        case "b": p.SetValue(true); break;
                        // Any other code, in practice "t", sets the white texture.
                        default: p.SetValue(_d.White); break;
                    }
                }
                // The technique count must match exactly, since the game selects techniques by
                // index.
                Assert.Equal(e.Techniques, effect.Techniques.Count);
                foreach (EffectTechnique technique in effect.Techniques)
                {
                    effect.CurrentTechnique = technique;
                    // The returned pixels are ignored; drawing without an exception is what is
                    // checked.
                    Render(() => Draw(effect, e.Input));
                }
            }
        }
    }

    /// <summary>
    /// Sprite effects go through a SpriteBatch, particles through a zero-filled buffer of the
    /// game's particle vertex, and model and instanced effects through DrawQuad.
    /// </summary>
    private void Draw(Effect effect, Input input)
    {
        if (input == Input.Sprite)
        {
            var batch = new SpriteBatch(G);
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
            batch.Draw(_d.White, new Rectangle(8, 8, 48, 48), Color.White);
            batch.End();
            return;
        }
        VertexBuffer particles = null;
        if (input == Input.Particle)
        {
            // Zeroed particles have no size: only that the shaders compile and link is at stake here.
            var decl = (VertexDeclaration)typeof(CollectionManager).Assembly.GetType("DrasaZo.ParticleVertex").GetField("VertexDeclaration").GetValue(null);
            particles = new VertexBuffer(G, decl, 4, BufferUsage.WriteOnly);
            // Four vertices of VertexDeclaration.VertexStride bytes each, all zero.
            particles.SetData(new byte[4 * decl.VertexStride]);
        }
        // A single identity instance, used only for instanced input.
        var instance = new VertexTypeInstancingData { Transform = Matrix.Identity, Colour = Vector4.One, Saturation = 1 };
        DrawQuad(effect, input == Input.Instanced ? new[] { instance } : null, particles);
    }

    /// <summary>
    /// vb, or an 8 x 8 quad about the model origin facing up (+Z), bound as ModelCollection binds a mesh part, or
    /// with an instance stream as InstancedModelCollection.DrawModelHardwareInstancing binds it.
    /// </summary>
    private void DrawQuad(Effect effect, VertexTypeInstancingData[] instances, VertexBuffer vb = null)
    {
        if (vb == null)
        {
            // Corners at plus and minus 4 give an 8 unit square in the XY plane, with normals
            // along +Z.
            vb = new VertexBuffer(G, VertexPositionNormalTexture.VertexDeclaration, 4, BufferUsage.WriteOnly);
            vb.SetData(new[]
            {
                new VertexPositionNormalTexture(new Vector3(-4, -4, 0), Vector3.UnitZ, new Vector2(0, 1)),
                new VertexPositionNormalTexture(new Vector3(4, -4, 0), Vector3.UnitZ, new Vector2(1, 1)),
                new VertexPositionNormalTexture(new Vector3(4, 4, 0), Vector3.UnitZ, new Vector2(1, 0)),
                new VertexPositionNormalTexture(new Vector3(-4, 4, 0), Vector3.UnitZ, new Vector2(0, 0)),
            });
        }
        G.RasterizerState = RasterizerState.CullNone;
        G.DepthStencilState = DepthStencilState.Default;
        G.BlendState = BlendState.AlphaBlend;
        G.Indices = new IndexBuffer(G, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
        // Two triangles, 0-1-2 and 0-2-3, cover the four corners.
        G.Indices.SetData(new short[] { 0, 1, 2, 0, 2, 3 });
        if (instances == null)
        {
            G.SetVertexBuffer(vb, 0);
        }
        else
        {
            var instanceBuffer = new DynamicVertexBuffer(G, VertexTypeInstancingData.VertexDeclaration, instances.Length, BufferUsage.WriteOnly);
            G.SetVertexBuffer(null);
            instanceBuffer.SetData(instances, 0, instances.Length, SetDataOptions.Discard);
            // The geometry stream has instance frequency 0 and the instance stream frequency 1, so
            // each instance's transform and colour are read once per instance.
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

    /// <summary>
    /// Binds the target, clears it to black and runs the draw. It then unbinds the target so its
    /// data can be read, and returns the pixels row by row; pixel (x, y) is at y * 64 + x.
    /// </summary>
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
        // GetUninitializedObject runs no constructor, so only toonLookup and Shaders hold values;
        // the white texture serves as the cel ramp.
        var colMan = (CollectionManager)RuntimeHelpers.GetUninitializedObject(typeof(CollectionManager));
        colMan.toonLookup = _d.White;
        colMan.Shaders = new ShaderManager();
        colMan.Shaders.LoadContent(_d.Content);
        // The static is replaced for the whole game; this test's Dispose restores it.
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
            // Technique 0, with the mask colour switched on.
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
        // (55, 24) is 7 pixels right of the centre, past the quad's half-width of 4; (32, 32) is
        // the world origin; (48, 40) is 16 pixels below.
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
        // Instance 0 sits at world (-16, 16), pixel (16, 16); instance 1 at world (16, -16), pixel
        // (48, 48).
        instances[0].Transform = Matrix.CreateTranslation(-16, 16, 0);
        instances[0].Colour = new Vector4(0, 1, 0, 1);
        instances[0].Saturation = 1;
        // The scale comes before the translation, so the quad halves to 4 units about its own
        // centre.
        instances[1].Transform = Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(16, -16, 0);
        instances[1].Colour = new Vector4(0, 0, 1, 1);
        instances[1].Saturation = 1;
        Color[] pixels = Render(() =>
        {
            // The last of the five techniques.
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
