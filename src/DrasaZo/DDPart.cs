/*
 * Pairs a model with its transform matrix for one part.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace DrasaZo
{
    public struct DDPart
    {
        public Model model;
        public Matrix matrix;
    }
}
