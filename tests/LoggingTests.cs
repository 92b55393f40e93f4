/*
 * Checks that TraceQueue writes each message to NLog at the expected level and logger name, raises
 * its static events for errors, fatals, exceptions and old-style calls, and that its level
 * switches turn on exactly the expected NLog levels. Each test installs a fresh capture first. The
 * event test unsubscribes in finally because the handlers are static and would otherwise keep
 * firing in later tests.
 */
using System;
using System.Collections.Generic;
using Calrevel.Logging;
using NLog;
using Xunit;
using LogLevel = Calrevel.Logging.LogLevel;

namespace Calrevel.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void InstanceMethodsWriteAtTheirLevelsWithArguments()
        {
            // Entries look like "level|logger|message|exception", so a trailing bar means no
            // exception was logged.
            var logs = NLogCapture.Start();
            var log = new TraceQueue("Named");
            log.Trace("t {0}", 1);
            log.Debug("d {0}", 2);
            log.Info("i {0}", 3);
            log.Warn("w {0}", 4);
            log.Error("e {0}", 5);
            log.Fatal("f {0}", 6);
            // With no arguments the text is written as given, placeholder and all, rather than
            // formatted.
            log.Info("plain {0}");
            Assert.Equal(new[] { "Trace|Named|t 1|", "Debug|Named|d 2|", "Info|Named|i 3|", "Warn|Named|w 4|",
                "Error|Named|e 5|", "Fatal|Named|f 6|", "Info|Named|plain {0}|" }, logs);
        }

        [Fact]
        public void ExceptionsAndEventsReachTheirHandlers()
        {
            var logs = NLogCapture.Start();
            var log = new TraceQueue("Named");
            var seen = new List<string>();
            Action<string> error = m => seen.Add("error:" + m), fatal = m => seen.Add("fatal:" + m), unknown = m => seen.Add("unknown:" + m);
            Action<Exception> exception = e => seen.Add("exception:" + e.Message);
            TraceQueue.ErrorMessageLogged += error;
            TraceQueue.FatalMessageLogged += fatal;
            TraceQueue.UnknownMessageLogged += unknown;
            TraceQueue.ExceptionLogged += exception;
            try
            {
                log.Error("bad");
                log.Fatal("worse");
                log.ErrorException("failed", new InvalidOperationException("boom"));
                log.FatalException("died", new InvalidOperationException("bang"));
                // Static TraceOld calls log under the logger name "Static". The expected entries
                // show Failure mapped to Error, an exception at TracingLevel.Error mapped to Fatal
                // with an empty message, and Engineering mapped to Trace.
                TraceQueue.TraceOld(this, TracingLevel.Failure, "old {0}", 1);
                TraceQueue.TraceOld(new Exception("static"), TracingLevel.Error);
                TraceQueue.TraceOld("message", TracingLevel.Engineering);
            }
            finally
            {
                TraceQueue.ErrorMessageLogged -= error;
                TraceQueue.FatalMessageLogged -= fatal;
                TraceQueue.UnknownMessageLogged -= unknown;
                TraceQueue.ExceptionLogged -= exception;
            }
            // Failure and Engineering messages reach UnknownMessageLogged rather than the error
            // handler, and the old-style exception reaches ExceptionLogged; the order follows the
            // calls.
            Assert.Equal(new[] { "error:bad", "fatal:worse", "exception:boom", "exception:bang", "unknown:old {0}", "exception:static", "unknown:message" }, seen);
            // Entries 0 and 1 are the plain error and fatal; exception entries carry the message
            // and the exception text in separate fields.
            Assert.Equal("Error|Named|failed|boom", logs[2]);
            Assert.Equal("Fatal|Named|died|bang", logs[3]);
            Assert.Equal("Error|Static|old 1|", logs[4]);
            Assert.Equal("Fatal|Static||static", logs[5]);
            Assert.Equal("Trace|Static|message|", logs[6]);
        }

        /// <summary>
        /// Builds one letter per enabled level, from most to least severe, so "FEW" means Fatal,
        /// Error and Warn are on and the rest are off.
        /// </summary>
        static string Enabled(ILogger logger)
        {
            return string.Concat(logger.IsFatalEnabled ? "F" : "", logger.IsErrorEnabled ? "E" : "", logger.IsWarnEnabled ? "W" : "",
                logger.IsInfoEnabled ? "I" : "", logger.IsDebugEnabled ? "D" : "", logger.IsTraceEnabled ? "T" : "");
        }

        [Fact]
        public void LevelSwitchesEnableExactlyTheirLevels()
        {
            NLogCapture.Start();
            var logger = LogManager.GetLogger("Levels");
            var expected = new Dictionary<LogLevel, string>
            {
                [LogLevel.Fatal] = "F", [LogLevel.Error] = "FE", [LogLevel.Warn] = "FEW",
                [LogLevel.Info] = "FEWI", [LogLevel.Debug] = "FEWID", [LogLevel.Trace] = "FEWIDT",
            };
            foreach (var pair in expected)
            {
                // Each LogLevel enables itself and every more severe level.
                TraceQueue.LogLevel = pair.Key;
                Assert.Equal(pair.Value, Enabled(logger));
            }
            // TracingLevel.Error enables only Fatal, while Off, Failure and the value cast from 3
            // all give "FE".
            var tracing = new Dictionary<TracingLevel, string>
            {
                [TracingLevel.Off] = "FE", [TracingLevel.Error] = "F", [TracingLevel.Failure] = "FE", [TracingLevel.Warning] = "FEW",
                [TracingLevel.Information] = "FEWI", [TracingLevel.Success] = "FEWID", [TracingLevel.Engineering] = "FEWIDT", [(TracingLevel)3] = "FE",
            };
            foreach (var pair in tracing)
            {
                // First sets a level whose result differs from the expected one, so each assertion
                // proves SetLogLevel changed the state and is not passing on what the previous
                // iteration left behind.
                TraceQueue.SetLogLevel(pair.Value == "FEWIDT" ? TracingLevel.Error : TracingLevel.Engineering);
                TraceQueue.SetLogLevel(pair.Key);
                Assert.Equal(pair.Value, Enabled(logger));
            }
        }
    }
}
