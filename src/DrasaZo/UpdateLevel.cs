namespace DrasaZo
{
    /// <summary>
    /// UpdateLevel enum descibes what update level physics object is currently experiencing.
    /// </summary>
    public enum UpdateLevel
    {
        /// <summary>
        /// Update level a physics object is currently running at.
        /// </summary>
        standard,
        bullet,
        simple,
        nocollision,
        physics
    }
}
