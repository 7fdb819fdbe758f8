/*
 * Holds instanced shadow models with one ring buffer of transforms per sub-type. LoadContent sets
 * every instance slot to full colour and saturation once. Reset rewinds the write cursors, and Add
 * writes a transform at the cursor of its sub-type and advances it, wrapping back to slot 0 at
 * capacity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    public class DefaultShadows : InstancedModelCollection
    {
        public DefaultShadows(GraphicsDevice device, CollectionManager colMan)
            : base(device, "Content\\Shadows", 100, () =>  ScreenManager.colMan.Shaders.CloneInstancedBasic(), 5, colMan )
        {
            
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            for (int i = 0; i < typeCount; i++)
			{
                for (int j = 0; j < maxObjects; j++)
			    {
                    matrixArray[i][j].Colour = Vector4.One;
                    matrixArray[i][j].Saturation = 1f;
			    }
			}
        }

        public override void Update(float deltaTime)
        {
            // no more updating - can pass off
        }

        /// <summary>
        /// Rewinding the cursors does not clear stored transforms; later Adds overwrite them
        /// starting from slot 0.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < typeCount; i++)
            {
                subTypeIndex[i] = 0;
            }
        }

        public void Add(Matrix matrix, int subType)
        {
            // subType must be below typeCount. Once a sub-type's buffer is full, the next Add
            // reuses slot 0, so the oldest transform is replaced first.
            matrixArray[subType][subTypeIndex[subType]].Transform = matrix;

            subTypeIndex[subType] = subTypeIndex[subType] + 1;

            if (subTypeIndex[subType] >= maxObjects)
            {
                subTypeIndex[subType] = 0;
            }
        }
    }
}
