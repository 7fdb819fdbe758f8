namespace DrasaZo
{
    /// Inform display what to show
    public enum DisplayStep
    {
        /// <summary>
        /// Order of steps shown by the results display.
        /// </summary>
        Intro,
        ColourCount,
        Penalties,
        Awards,
        Shuffle,
        Continue
    }
}
