/*
 * Holds head models from the heads content and shares the global collection manager. New puts a
 * default ModelObject at index count while count is below maxObjects, then calls the base New.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class PlayerHeads : ModelCollection
    {
        public PlayerHeads(GraphicsDevice device) :
            base(device, @"Content\Heads", 8, "PerPixelToon", 8, GameStateManagement.ScreenManager.colMan)
        {
        }

        public void New()
        {
            if (count < maxObjects)
            {
                objects[count] = new ModelObject(new Vector2(1, 1), 0, null, false, false);
                base.New(0, 0, 0, false);
            }
        }
    }
}
