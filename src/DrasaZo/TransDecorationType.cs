namespace DrasaZo
{
    /// <summary>
    /// TransDecorationType describes what type of decoration a player vehicle can have
    /// </summary>
    public enum TransDecorationType
    {
        /// <summary>
        /// Visual effects on a vehicle's boosters.
        /// </summary>
        BoosterGlow,
        BoosterFlame
    }
}
