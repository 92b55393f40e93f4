namespace Calrevel.Logging
{
    /// <summary>
    /// NLog specific log levels. This corresponds to severity
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Lower values are more severe, the reverse of NLog's own ordinals.
        /// </summary>
        Fatal = 0,

        Error = 1,

        Warn = 2,

        Info = 3,

        Debug = 4,

        Trace = 5
    }
}
