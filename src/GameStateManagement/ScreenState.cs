namespace GameStateManagement
{
    /// <summary>
    /// Enum descibes the screen transition state.
    /// </summary>
    public enum ScreenState
    {
        /// <summary>
        /// Where a screen is in its transition lifecycle.
        /// </summary>
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
