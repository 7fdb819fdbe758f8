/*
 * Wraps a toon-shading Effect for instanced drawing. The constructor looks up the LightPos,
 * MaxHeight and AniVector parameters once, and the write-only properties push values straight into
 * them.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DrasaZo
{
    public class InstancedToonShader : Shader, IInstancedShader
    {
        EffectParameter _lightPosParam;
        EffectParameter _maxHeightParam;
        EffectParameter _aniVectorParam;

        public InstancedToonShader(Effect effect)
            : base(effect)
        {
            this._lightPosParam = effect.Parameters["LightPos"];
            this._maxHeightParam = effect.Parameters["MaxHeight"];
            this._aniVectorParam = effect.Parameters["AniVector"];
            // CelMap is set only here, so colMan.toonLookup must be loaded before this shader is
            // built.
            effect.Parameters["CelMap"].SetValue(GameStateManagement.ScreenManager.colMan.toonLookup);
        }


        public Vector4 lightPos
        {
            set { this._lightPosParam.SetValue(value); }
        }

        public float MaxHeight
        {
            set { this._maxHeightParam.SetValue(value); }
        }
        public float AniVector
        {
            set { this._aniVectorParam.SetValue(value); }
        }
    }
}
