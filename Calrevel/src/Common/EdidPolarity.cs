namespace Calrevel.Common
{
    /// <summary>
    /// Sync polarity as an EDID detailed timing descriptor encodes it: Positive sets the polarity bit.
    /// </summary>
    public enum EdidPolarity
    {
        Negative = 0,
        Positive = 1
    }
}
