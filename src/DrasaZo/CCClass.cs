namespace DrasaZo
{
    /// <summary>
    /// Engine classes, slowest first: 250cc, 500cc and 1000cc. The name is part of each ghost file name.
    /// </summary>
    public enum CCClass
    {
        A,
        B,
        C
    }
}
