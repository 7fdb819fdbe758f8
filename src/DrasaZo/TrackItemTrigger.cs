/*
 * Lists the actions that can fire a track item. None is the default.
 */
namespace DrasaZo
{
    public enum TrackItemTrigger
    {
        None,
        PirmaryShoot,
        SecondaryShoot,
        Lay,
        Boost
    }
}
