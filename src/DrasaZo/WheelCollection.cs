using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    /// <summary>
    /// One WheelObject per kart, each holding the four wheel matrices of its kart. There is a
    /// single wheel model, "textureName\0", drawn four times per kart.
    /// </summary>
    public class WheelCollection : ModelCollection
    {
        public WheelCollection(GraphicsDevice device, string textureName, int maxObjects, CollectionManager colMan)
            : base(device, textureName, maxObjects, "PerPixelToon", 1, colMan)
        {
        }

        /// <summary>
        /// Adds the wheels of a kart at objects[count - 1]. The wheel placement itself comes from
        /// the kart's CarDetails when the wheels are turned (WheelObject.UpdateRotations).
        /// </summary>
        public void New(float size, float frontY, float backY, float offX, float height, PlayerObject player)
        {
            if (count < maxObjects)
            {
                objects[count] = new WheelObject(new Vector2(size), 0, null, frontY, backY, offX, height, player);
                base.New(player.x, player.y, player.z, false);
            }
        }

        /// <summary>
        /// Keeps where each wheel is in the world, for the next frame's ground test, skid marks
        /// and dirt.
        /// </summary>
        public override void Update(float deltaTime)
        {
            for (int i = 0; i < count; i++)
            {
                WheelObject wheel = objects[i] as WheelObject;
                wheel.frontLOldPos = wheel.frontL.Translation;
                wheel.frontROldPos = wheel.frontR.Translation;
                wheel.BackLOldPos = wheel.backL.Translation;
                wheel.BackROldPos = wheel.backR.Translation;
            }
            base.Update(deltaTime);
        }

        /// <summary>
        /// Draws the four wheels of every visible kart in each human player's viewport.
        /// </summary>
        public override void Draw()
        {
            for (int i = 0; i < count; i++)
            {
                WheelObject wheel = objects[i] as WheelObject;
                if (wheel.active && wheel.IsVisible)
                {
                    DrawModel(device, wheel.frontL, wheel.shaderTechnique, wheel.subType, wheel.maskColour, wheel.isMasked, wheel.saturation);
                    DrawModel(device, wheel.frontR, wheel.shaderTechnique, wheel.subType, wheel.maskColour, wheel.isMasked, wheel.saturation);
                    DrawModel(device, wheel.backL, wheel.shaderTechnique, wheel.subType, wheel.maskColour, wheel.isMasked, wheel.saturation);
                    DrawModel(device, wheel.backR, wheel.shaderTechnique, wheel.subType, wheel.maskColour, wheel.isMasked, wheel.saturation);
                }
            }
        }
    }
}
