/*
 * Wraps an Effect as a Shader implementing IInstancedShader. Its light position, maximum height
 * and AniVector setters accept values and store nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    public class InstancedBasicShader : Shader, IInstancedShader
    {
        public InstancedBasicShader(Effect effect)
            : base(effect)
        {
        }

        public Vector4 lightPos { set { } }
        public float MaxHeight { set { } }
        public float AniVector { set { } }
    }
}
