namespace DrasaZo
{
    /// <summary>
    /// What mode items are in in this game.
    /// </summary>
    public enum ItemMode
    {
        /// <summary>
        /// How items are obtained during a game, or whether they are disabled.
        /// </summary>
        Shop,
        Pickup,
        Off
    }
}
