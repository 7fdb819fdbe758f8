/*
 * Holds the menu sprite sheet. Load fetches it through the given content manager from the
 * Content\Menu\Menu asset, and Textures stays null until Load has run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DrasaZo
{
    public class MenuGraphics
    {
        public SpriteSheet Textures;

        private const int TextureCount = 33;

        public void Load(ContentManager content)
        {
             Textures = content.Load<SpriteSheet>(@"Content\Menu\Menu");
        }
    }
}
