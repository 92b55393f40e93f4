namespace Calrevel.Common
{
    /// <summary>
    /// The four edges of an output, in clockwise order.
    /// </summary>
    public enum OutputEdge
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
