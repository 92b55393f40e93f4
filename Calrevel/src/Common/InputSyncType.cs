namespace Calrevel.Common
{
    /// <summary>
    /// How an input finds its sync.
    /// </summary>
    public enum InputSyncType
    {
        AutoDetect
    }
}
