namespace Calrevel.Logging
{
    /// <summary>
    /// The original Spartan's logging levels. This is
    /// a deprecated custom enum. New code will be added using LogLevel
    /// </summary>
    [System.Serializable]
    public enum TracingLevel
    {
        /// <summary>
        /// The values are powers of two, but the switches in TraceQueue treat them as single
        /// levels, not as flag combinations.
        /// </summary>
        Off = 0,
        Error = 1,
        Failure = 2,
        Warning = 4,
        Information = 8,
        Success = 16,
        Engineering = 32
    }
}
