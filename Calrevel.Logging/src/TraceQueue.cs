using System;
using System.Diagnostics;
using NLog;
using NLog.Config;
using LogLevel = Calrevel.Logging.LogLevel;

namespace Calrevel.Logging
{
    /// <summary>
    ///
    /// This is the core of logging for Spartan. The usages can be represented as follows
    ///
    /// Console : MyClass instance <---- NLog logger instance <--- Spartan Logger wrapper <---
    /// static reference of the NLog.Logger instance for "Static" <--- Static TraceQueue
    ///
    /// All other C# code can use either the static methods or the one of the instantiate "Spartan Logger" instances
    /// </summary>
    public class TraceQueue
    {
        /// <summary>
        /// Shared by every static TraceOld overload; the instance methods never use it and write to
        /// the logger named in the constructor.
        /// </summary>
        private static readonly Logger StaticLogger;
        private readonly Logger _logger;

        static TraceQueue()
        {
            // Fetched once when the type is first used, so every static call writes to the logger
            // named "Static".
            StaticLogger = LogManager.GetLogger("Static");
        }

        #region Static methods and events

        /// <summary>
        /// Log a message with the Static logger. Spartan classes should use an instance,
        /// and non-spartan code should use this
        /// </summary>
        public static void TraceOld(object sender, TracingLevel level, string msg, params object[] args)
        {
            {
                // A failure inside the logging call is swallowed so it never reaches the caller,
                // and the event below still fires.
                try
                {
                    // Passing typeof(TraceQueue) as the wrapper type lets NLog skip these frames
                    // when it reports the call site. Args are format parameters and may be empty.
                    StaticLogger.Log(typeof(TraceQueue), new LogEventInfo(GetNLogLevel(level), StaticLogger.Name, msg) { Parameters = args });
                }
                catch (Exception)
                { }
                // Raised even if the log call threw or the level is disabled, so test handlers see
                // every message that passes through here.
                OnUnknownMessageLogged(msg);
            }
        }

        /// <summary>
        /// Only used for deserization. It is only used by CommonClassUtil's DeserializeArbitraryObject method.
        /// These can be removed in the future if know that the preference and all other objects uses the Common Services one to deserialize
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="level"></param>
        /// <param name="sender"></param>
        public static void TraceOld(Exception ex, TracingLevel level = TracingLevel.Warning, object sender = null)
        {
            // The exception is recorded with an empty message, so only the exception text
            // describes the event.
            try
            {
                StaticLogger.Log(typeof(TraceQueue), new LogEventInfo(GetNLogLevel(level), StaticLogger.Name, "") { Exception = ex });
            }
            catch (Exception)
            { }
            // Raised after the log attempt whatever its outcome, so tests see the exception even
            // if NLog failed.
            OnExceptionLogged(ex);
        }

        /// <summary>
        /// Only used for deserization. It is only used by CommonClassUtil's DeserializeArbitraryObject method.
        /// These can be removed in the future if know that the preference and all other objects uses the Common Services one to deserialize
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        /// <param name="sender"></param>
        /// <param name="category"></param>
        /// <param name="eventId"></param>
        /// <param name="data"></param>
        /// <param name="stack"></param>
        /// <param name="machineName"></param>
        public static void TraceOld(String message,
                               TracingLevel level = TracingLevel.Information,
                               object sender = null,
                               short category = 0,
                               int eventId = 0,
                               byte[] data = null,
                               StackTrace stack = null,
                               string machineName = null)
        {
            try
            {
                // This overload logs only the message; sender, category, eventId, data, stack and
                // machineName are accepted but never used.
                StaticLogger.Log(typeof(TraceQueue), new LogEventInfo(GetNLogLevel(level), StaticLogger.Name, message));
            }
            catch (Exception)
            { }
            // Routed to the unknown-message event, not the error or fatal events, whatever the
            // level.
            OnUnknownMessageLogged(message);
        }

        /// <summary>
        /// Maps a TracingLevel to a minimum LogLevel and applies it through the LogLevel setter to
        /// every logging rule. This mapping differs from GetNLogLevel, so the two switches must be
        /// kept in step on purpose, not by copying one into the other.
        /// </summary>
        public static void SetLogLevel(TracingLevel level)
        {
            switch (level)
            {
                // Off does not turn logging off here; it leaves Fatal and Error enabled.
                case TracingLevel.Off:
                    LogLevel = LogLevel.Error;
                    break;

                // The older Error level is the most severe one, so it maps to Fatal, the same as
                // in GetNLogLevel.
                case TracingLevel.Error:
                    LogLevel = LogLevel.Fatal;
                    break;

                case TracingLevel.Failure:
                    LogLevel = LogLevel.Error;
                    break;

                case TracingLevel.Warning:
                    LogLevel = LogLevel.Warn;
                    break;

                case TracingLevel.Information:
                    LogLevel = LogLevel.Info;
                    break;

                case TracingLevel.Success:
                    LogLevel = LogLevel.Debug;
                    break;

                case TracingLevel.Engineering:
                    LogLevel = LogLevel.Trace;
                    break;

                // A value outside the enum, for example (TracingLevel)3, leaves Fatal and Error
                // enabled.
                default:
                    LogLevel = LogLevel.Error;
                    break;
            }
        }

        /// <summary>
        /// Converts one message's TracingLevel into the NLog level it is written at. Off yields
        /// NLog's Off level, and any value outside the enum is written as Warn.
        /// </summary>
        private static NLog.LogLevel GetNLogLevel(TracingLevel level)
        {
            switch (level)
            {
                case TracingLevel.Off:
                    return NLog.LogLevel.Off;

                case TracingLevel.Error:
                    return NLog.LogLevel.Fatal;

                case TracingLevel.Failure:
                    return NLog.LogLevel.Error;

                case TracingLevel.Warning:
                    return NLog.LogLevel.Warn;

                case TracingLevel.Information:
                    return NLog.LogLevel.Info;

                case TracingLevel.Success:
                    return NLog.LogLevel.Debug;

                case TracingLevel.Engineering:
                    return NLog.LogLevel.Trace;

                default:
                    return NLog.LogLevel.Warn;
            }
        }

        /// <summary>
        /// When a fatal message is traced, this event is triggered. This event is used in tests.
        /// </summary>
        public static event Action<string> FatalMessageLogged;

        /// <summary>
        /// When an exception is traced, this event is triggered. This event is used in tests.
        /// </summary>
        public static event Action<Exception> ExceptionLogged;

        /// <summary>
        /// When a message is trace for unknown reasons. Used in tests
        /// </summary>
        public static event Action<string> UnknownMessageLogged;

        /// <summary>
        /// When an error message is traced. Used in tests
        /// </summary>
        public static event Action<string> ErrorMessageLogged;

        /// <summary>
        /// Each On* helper checks for subscribers first because raising an event with none attached
        /// would throw a NullReferenceException. The check and the call read the field twice, so a
        /// handler removed on another thread in between can still cause that exception.
        /// </summary>
        private static void OnFatalMessageLogged(string message)
        {
            if (FatalMessageLogged != null)
            {
                FatalMessageLogged(message);
            }
        }

        private static void OnExceptionLogged(Exception ex)
        {
            if (ExceptionLogged != null)
            {
                ExceptionLogged(ex);
            }
        }

        private static void OnUnknownMessageLogged(string message)
        {
            if (UnknownMessageLogged != null)
            {
                UnknownMessageLogged(message);
            }
        }

        private static void OnErrorMessageLogged(string message)
        {
            if (ErrorMessageLogged != null)
            {
                ErrorMessageLogged(message);
            }
        }

        #endregion Static methods and events

        /// <summary>
        /// Each instance wraps the NLog logger of the given name; LogManager returns the same
        /// logger for the same name.
        /// </summary>
        public TraceQueue(string name)
        {
            _logger = LogManager.GetLogger(name);
        }

        /// <summary>
        /// Changes the log level of the logger's logging rule
        /// </summary>
        public static LogLevel LogLevel
        {
            // This property is write-only. It changes the global NLog configuration, so it affects
            // every TraceQueue instance and the static logger alike.
            set
            {
                // Throws a NullReferenceException if no NLog configuration is loaded. Every
                // existing rule is rewritten, whatever its logger name pattern.
                foreach (LoggingRule rule in LogManager.Configuration.LoggingRules)
                {
                    // Each case enables the chosen level and every more severe one, and disables
                    // the rest, so the result does not depend on what was set before.
                    switch (value)
                    {
                        // Fatal enables only Fatal; everything less severe is disabled.
                        case LogLevel.Fatal:
                            rule.EnableLoggingForLevel(NLog.LogLevel.Fatal);

                            rule.DisableLoggingForLevel(NLog.LogLevel.Error);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Warn);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Info);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Debug);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Trace);
                            break;

                        case LogLevel.Error:
                            rule.EnableLoggingForLevel(NLog.LogLevel.Fatal);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Error);

                            rule.DisableLoggingForLevel(NLog.LogLevel.Warn);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Info);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Debug);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Trace);
                            break;

                        case LogLevel.Warn:
                            rule.EnableLoggingForLevel(NLog.LogLevel.Fatal);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Error);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Warn);

                            rule.DisableLoggingForLevel(NLog.LogLevel.Info);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Debug);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Trace);
                            break;

                        case LogLevel.Info:
                            rule.EnableLoggingForLevel(NLog.LogLevel.Fatal);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Error);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Warn);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Info);

                            rule.DisableLoggingForLevel(NLog.LogLevel.Debug);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Trace);
                            break;

                        case LogLevel.Debug:
                            rule.EnableLoggingForLevel(NLog.LogLevel.Fatal);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Error);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Warn);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Info);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Debug);
                            rule.DisableLoggingForLevel(NLog.LogLevel.Trace);
                            break;

                        // Trace enables all six levels, so nothing needs disabling.
                        case LogLevel.Trace:
                            rule.EnableLoggingForLevel(NLog.LogLevel.Fatal);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Error);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Warn);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Info);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Debug);
                            rule.EnableLoggingForLevel(NLog.LogLevel.Trace);
                            break;
                    }
                }

                // Apply config
                NLog.LogManager.ReconfigExistingLoggers();
            }
        }

        #region Log Trace methods

        /// <summary>
        /// For high-volume trace logging. This level of logging will not be outputted on production
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Trace(string message, params object[] args)
        {
            _logger.Log(typeof(TraceQueue),
                new LogEventInfo(NLog.LogLevel.Trace, _logger.Name, message) { Parameters = args });
        }

        /// <summary>
        /// For high-volume trace logging. This level of logging will not be outputted on production
        /// </summary>
        /// <param name="message"></param>
        public void Trace(string message)
        {
            _logger.Log(typeof(TraceQueue), new LogEventInfo(NLog.LogLevel.Trace, _logger.Name, message));
        }

        /// <summary>
        /// For high-volume debug messages. This level of logging will not be outputted on production
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Debug(string message, params object[] args)
        {
            _logger.Log(typeof(TraceQueue),
                new LogEventInfo(NLog.LogLevel.Debug, _logger.Name, message) { Parameters = args });
        }

        /// <summary>
        /// For high-volume debug messages. This level of logging will not be outputted on production
        /// </summary>
        /// <param name="message"></param>
        public void Debug(string message)
        {
            _logger.Log(typeof(TraceQueue), new LogEventInfo(NLog.LogLevel.Debug, _logger.Name, message));
        }

        /// <summary>
        /// For informational logging, such as information at the startup of applications. Sample production usages can
        /// be smtp port or other settings. This level of logging is not recommended on high-volume logs to avoid performance degradation
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Info(string message, params object[] args)
        {
            _logger.Log(typeof(TraceQueue),
                new LogEventInfo(NLog.LogLevel.Info, _logger.Name, message) { Parameters = args });
        }

        /// <summary>
        /// For informational logging, such as information at the startup of applications. Sample production usages can
        /// be smtp port or other settings. This level of logging is not recommended on high-volume logs to avoid performance degradation
        /// </summary>
        /// <param name="message"></param>
        public void Info(string message)
        {
            _logger.Log(typeof(TraceQueue), new LogEventInfo(NLog.LogLevel.Info, _logger.Name, message));
        }

        /// <summary>
        /// For warning logging, such as errors where user intervention is required. This is useful to quickly reduce application down-time
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void Warn(string message, params object[] args)
        {
            _logger.Log(typeof(TraceQueue),
                new LogEventInfo(NLog.LogLevel.Warn, _logger.Name, message) { Parameters = args });
        }

        /// <summary>
        /// For warning logging, such as errors where user intervention is required. This is useful to quickly reduce application down-time
        /// </summary>
        /// <param name="message"></param>
        public void Warn(string message)
        {
            _logger.Log(typeof(TraceQueue), new LogEventInfo(NLog.LogLevel.Warn, _logger.Name, message));
        }

        #endregion Log Trace methods

        #region Log Error methods

        /// <summary>
        /// For logging errors which does not require immediate intervention. Unlike warnings, this is not urgent messages. This should be accompanied by an exception if possible.
        /// </summary>
        public void Error(string message, params object[] args)
        {
            // The event fires before the message is logged; Fatal does the reverse. A handler that
            // throws here stops the message from being written.
            OnErrorMessageLogged(message);
            // No try/catch here, unlike LogException, so an NLog failure reaches the caller.
            _logger.Log(typeof(TraceQueue),
                new LogEventInfo(NLog.LogLevel.Error, _logger.Name, message) { Parameters = args });
        }

        /// <summary>
        /// For logging errors which does not require immediate intervention. Unlike warnings, this is not urgent messages. This should be accompanied by an exception if possible.
        /// </summary>
        public void Error(string message)
        {
            OnErrorMessageLogged(message);
            _logger.Log(typeof(TraceQueue), new LogEventInfo(NLog.LogLevel.Error, _logger.Name, message));
        }

        /// <summary>
        /// For logging FATAL errors and requires immediate intervention. This is usually because of unexpected results
        /// and the application can no longer proceed
        /// </summary>
        public void Fatal(string message, params object[] args)
        {
            // Logged first and then the event raised. If the log call throws, handlers are not
            // notified.
            _logger.Log(typeof(TraceQueue),
                new LogEventInfo(NLog.LogLevel.Fatal, _logger.Name, message) { Parameters = args });
            OnFatalMessageLogged(message);
        }

        /// <summary>
        ///
        /// Note: This is only for logging for exceptional reasons, do not use this for conditionally crashing your application. You can use Process.Kill()for this.
        /// For logging FATAL errors and requires immediate intervention. This is usually because of unexpected results
        /// and the application can no longer proceed. This does not signal an exception occurred.
        /// </summary>
        public void Fatal(string message)
        {
            _logger.Log(typeof(TraceQueue), new LogEventInfo(NLog.LogLevel.Fatal, _logger.Name, message));
            OnFatalMessageLogged(message);
        }

        /// <summary>
        /// For logging exceptions at the informational level
        /// </summary>
        public void InfoException(string message, Exception exception)
        {
            LogException(exception, NLog.LogLevel.Info, message);
        }

        /// <summary>
        /// For logging warning exceptions and requires
        /// immediate intervention. This is usually because of unexpected results
        /// and the application can no longer proceed
        /// </summary>
        public void WarnException(string message, Exception exception)
        {
            LogException(exception, NLog.LogLevel.Warn, message);
        }

        /// <summary>
        /// For logging error exceptions and requires
        /// immediate intervention. This is usually because of unexpected results
        /// and the application can no longer proceed
        /// </summary>
        public void ErrorException(string message, Exception exception)
        {
            LogException(exception, NLog.LogLevel.Error, message);
        }

        /// <summary>
        /// For logging fatal exceptions and requires
        /// immediate intervention. This is usually because of unexpected results
        /// and the application can no longer proceed
        /// </summary>
        public void FatalException(string message, Exception exception)
        {
            LogException(exception, NLog.LogLevel.Fatal, message);
        }

        /// <summary>
        /// Shared by the four *Exception methods. Only the exception event fires, never
        /// ErrorMessageLogged or FatalMessageLogged, even at Error or Fatal level.
        /// </summary>
        private void LogException(Exception ex, NLog.LogLevel level, string message)
        {
            try
            {
                // Logging failures are swallowed so the exception event below is still raised.
                _logger.Log(typeof(TraceQueue), new LogEventInfo(level, _logger.Name, message) { Exception = ex });
            }
            catch (Exception)
            { }
            OnExceptionLogged(ex);
        }
        #endregion Log Error methods
        #region Enabled Methods

        /// <summary>
        /// These read the current NLog state, so they change after the LogLevel setter runs.
        /// Callers can check them before building costly messages.
        /// </summary>
        public bool IsTraceEnabled { get { return _logger.IsTraceEnabled; } }

        public bool IsDebugEnabled { get { return _logger.IsDebugEnabled; } }

        public bool IsInfoEnabled { get { return _logger.IsInfoEnabled; } }

        public bool IsWarnEnabled { get { return _logger.IsWarnEnabled; } }

        public bool IsErrorEnabled { get { return _logger.IsErrorEnabled; } }

        public bool IsFatalEnabled { get { return _logger.IsFatalEnabled; } }

        #endregion
    }
}
