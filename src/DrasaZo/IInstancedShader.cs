/*
 * Wraps an Effect behind write-only properties for view-projection, world matrix, diffuse texture,
 * light position, maximum height and animation value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public interface IInstancedShader
    {
        Effect Effect { get; }
        Matrix ViewProj { set; }
        Matrix World { set; }
        Texture2D Diffuse { set; }
        Vector4 lightPos { set; }
        float MaxHeight { set; }
        float AniVector { set; }
    }
}
