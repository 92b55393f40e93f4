namespace Calrevel.Common
{
    /// <summary>
    /// Curve used for a blend ramp.
    /// </summary>
    public enum BlendCalculations
    {
        Bezier,
        Gamma,
        Velocity
    }
}
