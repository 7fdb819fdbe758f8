using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// Reads a SpriteSheet as the content pipeline's SpriteSheetWriter wrote it: the texture, then one rectangle per sprite.
    /// </summary>
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            Texture2D texture = input.ReadObject<Texture2D>();
            Rectangle[] rectangles = input.ReadObject<Rectangle[]>();
            return new SpriteSheet(texture, rectangles);
        }
    }
}
