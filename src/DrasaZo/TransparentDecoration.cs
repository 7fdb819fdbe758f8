using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameStateManagement;

namespace DrasaZo
{
    /// <summary>
    /// Decorations that need to be rendered in a different order 
    /// to the Instanced Decorations (i.e. those that can be 
    /// rendered with an alpha).
    /// </summary>
    public class TransparentDecoration : InstancedModelCollection
    {

        public TransparentDecoration(GraphicsDevice device, CollectionManager colMan)
            : base(device, "Content\\TransparentDecoration", 20, () => { return ScreenManager.colMan.Shaders.CloneInstancedBasic();}, 2, colMan)
        {
            
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            base.LoadContent(content);
            for (int i = 0; i < typeCount; i++)
            {
                for (int j = 0; j < maxObjects; j++)
                {
                    // Every slot starts untinted at full saturation, so slots never filled by Add
                    // still hold neutral values.
                    matrixArray[i][j].Colour = Vector4.One;
                    matrixArray[i][j].Saturation = 1;
                }
            }
            int j1 = 0;
            // Effects and technique names are paired by position, so techniques needs at least as
            // many entries as effects.
            foreach (IInstancedShader shader in effects)
            {
                shader.Effect.CurrentTechnique = shader.Effect.Techniques[techniques[j1]];
                j1++;
            }
        }

        public override void Reset()
        {
            // Only the per-type counts are cleared. Old transforms stay in the arrays until later
            // Add calls overwrite them.
            for (int i = 0; i < typeCount; i++)
            {
                subTypeIndex[i] = 0;
            }
        }

        /// <summary>
        /// Add a decoration at the matrix supplied with the type received
        /// </summary>
        /// <param name="matrix">Position of decoration</param>
        /// <param name="subType">Decoration type</param>
        public void Add(Matrix matrix, TransDecorationType subType, Vector4 col)
        {
            int curSub = (int)subType;
            matrixArray[curSub][subTypeIndex[curSub]].Transform = matrix;
            matrixArray[curSub][subTypeIndex[curSub]].Colour = col;
            matrixArray[curSub][subTypeIndex[curSub]].Saturation = 1;

            // The next Add of this type writes the following slot, and the counts keep growing
            // until Reset.
            subTypeIndex[curSub]++;
        }
    }
}
