/*
 * Exposes a toon animation effect as write-only properties: the constructor looks up the LightPos,
 * MaxHeight and AniVector parameters once, so each setter writes straight to the effect with no
 * name lookup.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion
namespace DrasaZo
{
    public class InstancedToonWithAnimationShader : Shader, IInstancedShader
    {
        private EffectParameter _lightPosParam;
        private EffectParameter _maxHeightParam;
        private EffectParameter _aniVectorParam;

        public InstancedToonWithAnimationShader(Effect effect): base(effect)
            
        {
            _lightPosParam = effect.Parameters["LightPos"];
            _maxHeightParam = effect.Parameters["MaxHeight"];
            _aniVectorParam = effect.Parameters["AniVector"];

            // CelMap is bound once here from the global collection manager, so its toonLookup
            // texture must exist before this shader is built.
            effect.Parameters["CelMap"].SetValue(GameStateManagement.ScreenManager.colMan.toonLookup);


        }

        public Vector4 lightPos
        {
            set { _lightPosParam.SetValue(value); }
        }

        public float MaxHeight
        {
            set { _maxHeightParam.SetValue(value); }
        }

        public float AniVector
        {
            set { _aniVectorParam.SetValue(value); }
        }


    }
}
