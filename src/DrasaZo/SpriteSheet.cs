using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// Many sprites packed into one texture, loaded as content; a sprite is found by its index in the sheet's
    /// source list.
    /// </summary>
    public class SpriteSheet
    {
        private readonly Rectangle[] _rectangles;

        public SpriteSheet(Texture2D texture, Rectangle[] rectangles)
        {
            Texture = texture;
            _rectangles = rectangles;
        }

        public Texture2D Texture { get; }

        /// <summary>
        /// Where sprite index lies in Texture.
        /// </summary>
        public Rectangle SourceRectangle(int index)
        {
            return _rectangles[index];
        }
    }
}
