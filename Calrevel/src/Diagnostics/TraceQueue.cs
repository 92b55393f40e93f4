using Calrevel.Diagnostics;
using Calrevel.Logging;
using System;
using System.Diagnostics;

namespace Calrevel.Diagnostics
{
    public static class TraceQueue
    {
        /// <summary>
        /// Qualified because this class has the same name. This is the Calrevel.Logging type, and
        /// every trace method below writes through this one instance.
        /// </summary>
        private static readonly Logging.TraceQueue Log = new Logging.TraceQueue("VallaraNode");
        /// <summary>
        /// Read once, when the type is initialised.
        /// </summary>
        private static string localMachineName = System.Environment.MachineName;

        /// <summary>
        /// Gets a value indicating whether the <see cref="TraceQueue"/> is active and recieving events.
        /// </summary>
        public static bool IsRunning { get; private set; }

        /// <summary>
        /// Gets the name of the machine, for tracing by remote procedure calls.
        /// </summary>
        public static string LocalMachineName
        {
            get { return localMachineName; }
        }

        /// <summary>
        /// Tracing counts as running from the first use of the type.
        /// </summary>
        static TraceQueue()
        {
            Startup();
        }

        public static void Startup()
        {
            // Repeated calls end in the same state, with IsRunning true.
            Shutdown();
            IsRunning = true;
        }

        public static void Shutdown()
        {
            IsRunning = false;
        }

        private static string FormatMessage(string msg, params object[] args)
        {
            // Without arguments the text is returned as is, so braces in it need no escaping. With
            // arguments it must be a valid format string, or string.Format throws FormatException.
            if (args == null || args.Length == 0)
            {
                return msg;
            }

            return string.Format(msg, args);
        }

        /// <summary>
        /// Trace a message at the specified <see cref="TracingLevel"/>.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="msg">The message.</param>
        public static void Trace(TracingLevel level, string msg, params object[] args)
        {
            LogEvent(FormatMessage(msg, args), level);
        }

        /// <summary>
        /// Trace an informational level message.
        /// </summary>
        /// <param name="msg">The message.</param>
        public static void Trace(string msg, params object[] args)
        {
            Trace(TracingLevel.Information, msg, args);
        }

        public static void TraceAndConsole(string msg, params object[] args)
        {
            // The text is formatted once here and passed on without arguments, so braces that come
            // from the arguments are not parsed again.
            string s = FormatMessage(msg, args);
            Console.WriteLine(s);
            TraceQueue.Trace(s);
        }

        public static void TraceAndConsole(TracingLevel level, string msg, params object[] args)
        {
            string s = FormatMessage(msg, args);
            Console.WriteLine(s);
            TraceQueue.Trace(level, s);
        }

        /// <summary>
        /// Traces the specified Exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="level">The level.</param>
        public static void Trace(Exception ex, TracingLevel level = TracingLevel.Warning, object sender = null)
        {
            // TargetSite can be null, e.g. for an exception that was never thrown. A null ex
            // throws NullReferenceException here.
            string methodName = ex.TargetSite == null ? "<Unknown>" : ex.TargetSite.Name;

            // Gives text such as: InvalidOperationException in method "Open": message.
            string msg = string.Format("{0} in method \"{1}\": {2}", ex.GetType().Name, methodName, ex.Message);
            LogEvent(msg, ex, level);
        }

        public static void Trace(string message, TracingLevel level = TracingLevel.Information, object sender = null, short category = 0, int eventId = 0, byte[] data = null, StackTrace stack = null, string machineName = null)
        {
            // A null or empty machine name is replaced by the local one in the TracingEvent
            // constructor.
            var tracingEvent = new TracingEvent(message, level, category, eventId, data, stack, sender, machineName);
            Trace(tracingEvent);
        }

        public static void Trace(TracingEvent tracingEvent)
        {
            LogEvent(tracingEvent.Message, tracingEvent.Level);
        }

        private static void LogEvent(string message, TracingLevel level)
        {
            // Engineering goes to Debug and Success goes to Trace. Unlisted levels fall back to
            // Info.
            switch (level)
            {
                case TracingLevel.Engineering:
                    Log.Debug(message);
                    break;
                case TracingLevel.Error:
                    Log.Error(message);
                    break;
                case TracingLevel.Failure:
                    Log.Fatal(message);
                    break;
                case TracingLevel.Information:
                    Log.Info(message);
                    break;
                case TracingLevel.Warning:
                    Log.Warn(message);
                    break;
                case TracingLevel.Success:
                    Log.Trace(message);
                    break;
                default:
                    Log.Info(message);
                    break;
            }
        }
        private static void LogEvent(string message, Exception ex, TracingLevel level)
        {
            // Here Engineering and Success are logged at Info, not at Debug or Trace as in the
            // overload above. Unlisted levels log the message without the exception.
            switch (level)
            {
                case TracingLevel.Engineering:
                    Log.InfoException(message, ex);
                    break;
                case TracingLevel.Error:
                    Log.ErrorException(message, ex);
                    break;
                case TracingLevel.Failure:
                    Log.FatalException(message, ex);
                    break;
                case TracingLevel.Information:
                    Log.InfoException(message, ex);
                    break;
                case TracingLevel.Warning:
                    Log.WarnException(message, ex);
                    break;
                case TracingLevel.Success:
                    Log.InfoException(message, ex);
                    break;
                default:
                    Log.Info(message);
                    break;
            }
        }
    }

    /// <summary>
    /// Describes a Tracing Event
    /// </summary>
    [Serializable]
    public class TracingEvent : EventArgs
    {
        /// <summary>
        /// Set at construction in local time. Time can overwrite it.
        /// </summary>
        private DateTime time = DateTime.Now;

        public string Message { get; set; }

        public int EventId { get; set; }

        public short Category { get; set; }

        public byte[] Data { get; set; }

        public StackTrace Stack { get; set; }

        public TracingLevel Level { get; set; }

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        public string MachineName { get; set; }

        private string source;

        private object sender;

        /// <summary>
        /// Gets the source of Tracing event. This will be the class
        /// that called the <see cref="TraceQueue"/> Trace method.
        /// </summary>
        public string Source
        {
            get
            {
                // Precedence is an assigned Source first, then the stack, then the sender's type.
                // When a stack is present, sender is never used.
                if (this.Stack == null && sender == null && source == null)
                {
                    return string.Intern("<unknown>");
                }

                if (source != null)
                {
                    return source;
                }

                if (this.Stack == null)
                {
                    return sender.GetType().FullName;
                }

                // Returns the first frame whose method's ReflectedType is not TraceQueue, as
                // Type.Method. If every frame is in TraceQueue, the result is null.
                for (int i = 0; i < this.Stack.FrameCount; i++)
                {
                    StackFrame frame = this.Stack.GetFrame(i);
                    var method = frame.GetMethod();
                    if (!method.ReflectedType.Equals(typeof(TraceQueue)))
                    {
                        return method.ReflectedType.FullName + "." + method.Name;
                    }
                }

                return null;
            }
            set { source = value; }
        }

        /// <summary>
        /// Text after the last dot, so "Ns.Type.Method" gives "Method". Null or empty is returned
        /// unchanged.
        /// </summary>
        public string SourceShortName
        {
            get
            {
                string s = this.Source;

                if (string.IsNullOrEmpty(s))
                {
                    return s;
                }

                int i = s.LastIndexOf('.');

                if (i < 0)
                {
                    return s;
                }

                return s.Substring(i + 1);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TracingEvent"/> class.
        /// </summary>
        /// <param name="message">The message that describes the event.</param>
        /// <param name="level">The tracing event type. Default is <see cref="TracingLevel.Information"/></param>
        /// <param name="category">The category that contains this event. Default is zero.</param>
        /// <param name="eventId">The ID of this event. Default is zero.</param>
        /// <param name="data">The data to log. Default is <see langword="null"/>.</param>
        /// <param name="stack">The stack frame. Default is <see langword="null"/>.</param>
        public TracingEvent(
            string message,
            TracingLevel level = TracingLevel.Information,
            short category = 0,
            int eventId = 0,
            byte[] data = null,
            StackTrace stack = null,
            object sender = null,
            string machineName = null)
        {
            this.Message = message;
            this.Stack = stack;
            this.Level = level;
            this.Category = category;
            this.EventId = eventId;
            this.Data = data;
            this.sender = sender;
            this.MachineName = string.IsNullOrEmpty(machineName) ? TraceQueue.LocalMachineName : machineName;
        }

        public override string ToString()
        {
            // Reads Source, which may walk the stack on each call. Example:
            // "Information:0:0:Ns.Type.Method:text".
            return string.Format("{0}:{1}:{2}:{3}:{4}", Level, Category, EventId, Source, Message);
        }
    }
}
