using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// A title image that waits for its delay, then slides in along its direction and lands with
    /// its top-left corner at offset from the centre of the screen.
    /// </summary>
    public class TextDropIn
    {
        const float DropTime = 0.3f;
        const float DropDistance = 800f;

        string _textureName;
        Texture2D _texture;
        Vector2 _offset;
        Vector2 _direction;
        float _delay;
        float _time;

        public TextDropIn(string textureName, Vector2 offset, Vector2 direction, float delay)
        {
            _textureName = textureName;
            _offset = offset;
            _direction = direction;
            _delay = delay;
        }

        public void LoadContent(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Content\\Img\\" + _textureName);
        }

        public void Update(float elapsed)
        {
            _time += elapsed;
        }

        public void Draw(SpriteBatch spriteBatch, Color colour)
        {
            if (_time < _delay)
                return;

            // Eases in: the remaining distance shrinks with the square of the time left.
            float left = MathHelper.Clamp(1f - (_time - _delay) / DropTime, 0f, 1f);
            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;
            Vector2 centre = new Vector2(viewport.Width / 2, viewport.Height / 2);
            Vector2 position = centre + _offset - _direction * DropDistance * left * left;
            spriteBatch.Draw(_texture, position, colour);
        }
    }
}
