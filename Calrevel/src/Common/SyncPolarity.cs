namespace Calrevel.Common
{
    /// <summary>
    /// Polarity of a horizontal or vertical sync pulse.
    /// </summary>
    public enum SyncPolarity
    {
        Negative,
        Positive
    }
}
