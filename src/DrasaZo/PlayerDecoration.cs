/*
 * Holds per-type arrays of instance transforms and colours for decoration models drawn with a
 * cloned instanced shader. Each frame, callers Reset the per-type counters and then Add a matrix
 * and colour per decoration, which fills that type's slots in order from zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DrasaZo
{
    public class PlayerDecoration : InstancedModelCollection
    {
        static Func<IInstancedShader> hp;
        public PlayerDecoration(GraphicsDevice device, CollectionManager colMan) : 
            base(device, @"Content\PlayerDecoration", 100, delegate()
            {
                return GameStateManagement.ScreenManager.colMan.Shaders.CloneInstancedToonWithAnimation();
            }, 7, colMan)
        {

            // Every type uses technique 0 except Warning, which uses technique 1.
            for (int i = 0; i < typeCount; i++)
            {
                techniques[i] = 0;
            }
            techniques[(int)PlayerDecorationType.Warning] = 1;
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            for (int type = 0; type < typeCount; type++)
            {
                for (int mi = 0; mi < maxObjects; mi++)
                {
                    // Instances start as opaque white at full saturation; Add later replaces only
                    // the colour.
                    matrixArray[type][mi].Colour = Vector4.One;
                    matrixArray[type][mi].Saturation = 1;
                }
            }
            // Effects are matched to techniques by position, so the i-th effect gets the technique
            // stored for type i.
            int i = 0;
            foreach (var effect in effects)
            {
                effect.Effect.CurrentTechnique = effect.Effect.Techniques[techniques[i]];
                i++;
            }
        }

        public override void Reset()
        {
            for (int i = 0; i < typeCount; i++)
            {
                // Only the counters are cleared; the next Adds overwrite old slots from zero.
                subTypeIndex[i] = 0;
            }
        }

        public void Add(Matrix matrix, PlayerDecorationType subType, Vector4 col)
        {
            int type = (int)subType;
            matrixArray[type][subTypeIndex[type]].Transform = matrix;            
            matrixArray[type][subTypeIndex[type]].Colour = col;
            subTypeIndex[type] += 1;
        }
    }
}
