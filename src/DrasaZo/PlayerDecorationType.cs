/*
 * Lists the decoration kinds that can be attached to a player, including pods, balloons, a warning
 * and a booster.
 */
namespace DrasaZo
{
    /// <summary>
    /// PlayerDecorationType.
    /// </summary>
    public enum PlayerDecorationType
    {
        Body,
        PodBike,
        PodGaldalor,
        Balloon,
        BalloonHat,
        Warning,
        Booster
    }
}
