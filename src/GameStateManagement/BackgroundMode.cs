namespace GameStateManagement
{
    /// <summary>
    /// Background Mode
    /// </summary>
    public enum BackgroundMode
    {
        /// <summary>
        /// Styles available for drawing the menu background.
        /// </summary>
        Streak,
        Checker,
        Stars,
        Galdalors
    }
}
