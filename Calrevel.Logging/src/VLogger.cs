using System;

namespace Calrevel.Logging
{
    /// <summary>
    /// Named loggers shared by the Vallara code: each writes through a TraceQueue of its own name.
    /// </summary>
    public class VLogger
    {
        public static readonly VLogger Default = new VLogger("Default");

        public static readonly VLogger Skills = new VLogger("Skills");

        private readonly TraceQueue traceQueue;

        private VLogger(string name)
        {
            traceQueue = new TraceQueue(name);
        }

        public void LogInformation(string message, params object[] args)
        {
            traceQueue.Info(message, args);
        }

        public void LogWarning(string message, params object[] args)
        {
            traceQueue.Warn(message, args);
        }

        public void LogError(Exception exception, string message)
        {
            traceQueue.ErrorException(message, exception);
        }
    }
}
