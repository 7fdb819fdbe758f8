namespace DrasaZo
{
    /// <summary>
    /// This enum value stores the types of floor tiles that the game will display.
    /// </summary>
    public enum FloorType
    {
        /// <summary>
        /// Floor tile kinds; the numeric order matches the int stored in FloorData.type.
        /// </summary>
        Free,
        Static,
        ArrowL,
        ArrowR,
        House,
        LapMarker,
        StartPosition,
        Jump,
        Boost,
        Container,
        Mine,
        Pits,
        Pickup,
        Ambient1,
        Ambient2,
        Ambient3,
        PickupBalls
    }
}
