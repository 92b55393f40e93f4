namespace Calrevel.Common
{
    /// <summary>
    /// Serrations of an output's vertical sync.
    /// </summary>
    public enum OutputSerrations
    {
        OFF,
        FullLine
    }
}
