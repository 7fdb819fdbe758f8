/*
 * Enumerates the items a player can hold. None is the zero default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace DrasaZo
{
    public enum PlayerItemType
    {
        None,
        Boost,
        RocketSalvo,
        Mine,
        EMD,
        Flare,
        HeatSeeker,
        FiftyCal
    }
}
