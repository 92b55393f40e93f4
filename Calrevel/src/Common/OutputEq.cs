namespace Calrevel.Common
{
    /// <summary>
    /// Equalisation pulses of an output.
    /// </summary>
    public enum OutputEq
    {
        OFF,
        FullLine
    }
}
