namespace Calrevel.Common
{
    /// <summary>
    /// Clockwise rotation of an output, in degrees.
    /// </summary>
    public enum RotationAngle
    {
        Rotate0 = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }
}
