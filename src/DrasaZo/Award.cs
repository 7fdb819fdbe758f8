namespace DrasaZo
{
    /// <summary>
    /// A cup's award at one class; saved as a short, so the values must stay 0 to 3.
    /// </summary>
    public enum Award
    {
        None,
        Bronze,
        Silver,
        Gold
    }
}
