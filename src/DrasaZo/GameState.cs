/*
 * Lists the game's phases in order, from player selection through the race to completion, then
 * breeding.
 */
using Microsoft.Xna.Framework.GamerServices;


namespace DrasaZo
{
    public enum GameState
    {
        PlayerSelect,
        CarSelect,
        Ready,
        PreRace,
        Race,
        Paused,
        Finished,
        PostRace,
        Complete,
        Breeding
    }
}
