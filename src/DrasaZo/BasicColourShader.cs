/*
 * Exposes a shader effect's "Colour" parameter as a write-only Vector4 property; the parameter
 * handle is looked up once in the constructor and reused for every set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DrasaZo
{
    public class BasicColourShader : Shader
    {
        EffectParameter _colourParam;

        public BasicColourShader(Effect effect)
            : base(effect)
        {
            _colourParam = effect.Parameters["Colour"];
        }

        public Vector4 Colour
        {
            set { _colourParam.SetValue(value); }
        }
    }
}
