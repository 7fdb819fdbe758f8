/*
 * Lists the two collectible kinds. The zero default is coin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace DrasaZo
{
    public enum CollectibleType
    {
        coin,
        Truffle
    }
}
