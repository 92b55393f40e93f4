namespace Calrevel.Common
{
    /// <summary>
    /// Sync type of an output: separate H and V sync with their polarities, or tri-level sync.
    /// </summary>
    public enum OutputSyncType
    {
        posHV,
        posHnegV,
        negHposV,
        negHV,
        TriLevel
    }
}
