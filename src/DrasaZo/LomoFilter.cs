/*
 * Applies a grain and vignette post-process to a whole frame. After LoadContent, a caller brackets
 * scene drawing with Begin, which redirects output to an offscreen target, and End, which restores
 * the screen and draws that target through the effect with a freshly shifted grain offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GameStateManagement;

namespace DrasaZo
{
    public class LomoFilter
    {
        private Effect _grainEffect;
        private EffectParameter _grainTexTileParam;
        private EffectParameter _grainTexTileOffsetParam;
        private Texture2D _grainTexture;
        private Texture2D _vignettingTexture;
        /// <summary>
        /// Repeat count of the grain texture across the screen and its accumulated scroll offset,
        /// both passed to the shader.
        /// </summary>
        private Vector2 _tile = Vector2.Zero;
        private Vector2 _tileOffset = Vector2.Zero;
        private GraphicsDevice _device;
        private Random _rand = new Random();
        RenderTarget2D _backBuffer;
        private SpriteBatch _spriteBatch;

        public LomoFilter(GraphicsDevice device)
        {
            _device = device;
            _spriteBatch = new SpriteBatch(_device);
        }

        public void LoadContent(ContentManager content)
        {
            PresentationParameters pp = _device.PresentationParameters;

            // Load our grain distortion shader and texture.
            _grainEffect = content.Load<Effect>("Content/Shaders/LomoEffect");
            _grainTexture = content.Load<Texture2D>("Content/Img/GrainTex");
            _grainEffect.Parameters["GrainMap"].SetValue(_grainTexture);

            // Load our vignetting texture.
            _vignettingTexture = content.Load<Texture2D>(@"Content\Img\Filter");
            _grainEffect.Parameters["VignettingMap"].SetValue(_vignettingTexture);

            // Store our effect parameters.
            _grainTexTileParam = _grainEffect.Parameters["Tile"];
            _grainTexTileOffsetParam = _grainEffect.Parameters["TileOffset"];

            // Integer division truncates: a 1280x720 buffer with a 256x256 grain texture gives 5
            // and 2 (720/256 = 2.81), and a texture larger than the buffer gives 0.
            _tile.X = (pp.BackBufferWidth / _grainTexture.Width);
            _tile.Y = (pp.BackBufferHeight / _grainTexture.Height);

            _grainTexTileParam.SetValue(_tile);

            // Matches the back buffer size and formats so the scene can be drawn into it
            // unchanged, with a multisample count of 2.
            _backBuffer = new RenderTarget2D(_device, pp.BackBufferWidth,
                        pp.BackBufferHeight, false, pp.BackBufferFormat,
                        pp.DepthStencilFormat, 2, RenderTargetUsage.DiscardContents);
        }

        public void Begin()
        {
            _device.SetRenderTarget(_backBuffer);
        }

        public void End()
        {
            // Unbinding the target first lets _backBuffer be sampled as a texture in the draw
            // below.
            _device.SetRenderTarget(null);

            _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                SamplerState.LinearClamp, DepthStencilState.Default,
                RasterizerState.CullNone, _grainEffect);

            // Update our shader's grain texture offset.
            _tileOffset.X += (float)_rand.NextDouble();
            _tileOffset.Y += (float)_rand.NextDouble();
            _grainTexTileOffsetParam.SetValue(_tileOffset);

            _spriteBatch.Draw(_backBuffer, _device.Viewport.Bounds, Color.White);
            _spriteBatch.End();
        }
    }
}
