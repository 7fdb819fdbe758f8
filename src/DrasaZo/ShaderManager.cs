/*
 * Loads six shader effects once and hands out clones wrapped in typed shader classes, so each
 * caller gets its own parameter set. LoadContent must run before any Clone method, because the
 * fields stay null until then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// Effect shader manager, creates a shader copy that can be used in the game...
    /// </summary>
    public class ShaderManager
    {
        private Effect _basicEffect = null;
        private Effect _colourEffect = null;
        private Effect _toonEffect = null;

        private Effect _instancedBasic = null;
        private Effect _instancedToon = null;
        private Effect _instancedToonWithAnimation = null;

        public void LoadContent(ContentManager content)
        {
            // Asset paths are resolved by the supplied content manager.
            _basicEffect = content.Load<Effect>("Content\\Shaders\\basiceffect2");
            _colourEffect = content.Load<Effect>("Content\\Shaders\\BasicEffectWithColour");
            _toonEffect = content.Load<Effect>("Content\\Shaders\\PerPixelToon");
            _instancedBasic = content.Load<Effect>("Content\\Shaders\\InstancedModelBasic");
            _instancedToon = content.Load<Effect>("Content\\Shaders\\InstancedModelToon");
            _instancedToonWithAnimation = content.Load<Effect>("Content\\Shaders\\InstancedModelToonWithAnimation");
        }

        /// <summary>
        /// Each call returns a new clone, so changes made through one shader do not affect others.
        /// </summary>
        public Shader CloneBasic()
        {
            return new Shader(_basicEffect.Clone());
        }

        public BasicColourShader CloneColour()
        {
            return new BasicColourShader(_colourEffect.Clone());
        }

        public ToonShader CloneToon()
        {
            return new ToonShader(_toonEffect.Clone());
        }

        public InstancedBasicShader CloneInstancedBasic()
        {
            return new InstancedBasicShader(_instancedBasic.Clone());
        }

        public InstancedToonShader CloneInstancedToon()
        {
            return new InstancedToonShader(_instancedToon.Clone());
        }

        public InstancedToonWithAnimationShader CloneInstancedToonWithAnimation()
        {
            return new InstancedToonWithAnimationShader(_instancedToonWithAnimation.Clone());
        }

    }
}
