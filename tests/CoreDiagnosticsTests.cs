/*
 * Checks that trace calls on the diagnostics queue reach NLog with the expected level, logger name
 * and message, and that TracingEvent derives its source, short name, text form and machine name as
 * expected. NLogCapture.Start returns a list of captured lines that the tests clear or index
 * before asserting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Calrevel.Logging;
using Xunit;
using DiagnosticsTraceQueue = Calrevel.Diagnostics.TraceQueue;
using TracingEvent = Calrevel.Diagnostics.TracingEvent;

namespace Calrevel.Tests
{
    public class CoreDiagnosticsTests
    {
        [Fact]
        public void EachTracingLevelReachesItsNLogLevel()
        {
            // Each captured line reads level|logger|message|exception text, so the last field is
            // empty when no exception is attached.
            var logs = NLogCapture.Start();
            var expected = new Dictionary<TracingLevel, string>
            {
                [TracingLevel.Engineering] = "Debug", [TracingLevel.Error] = "Error", [TracingLevel.Failure] = "Fatal",
                [TracingLevel.Information] = "Info", [TracingLevel.Warning] = "Warn", [TracingLevel.Success] = "Trace", [TracingLevel.Off] = "Info",
            };
            foreach (var pair in expected)
            {
                logs.Clear();
                // The argument 7 fills the placeholder, giving "value 7". Off has no NLog level of
                // its own and is expected to come out as Info.
                DiagnosticsTraceQueue.Trace(pair.Key, "value {0}", 7);
                Assert.Equal(pair.Value + "|VallaraNode|value 7|", Assert.Single(logs));
            }
            logs.Clear();
            // With no arguments the text is logged as given, so the placeholder stays unformatted.
            DiagnosticsTraceQueue.Trace("text {0}");
            Assert.Equal("Info|VallaraNode|text {0}|", Assert.Single(logs));
        }

        /// <summary>
        /// NoInlining keeps Fail as its own stack frame, so the traced exception names the method
        /// "Fail".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void Fail()
        {
            throw new InvalidOperationException("broken");
        }

        [Fact]
        public void ExceptionsAreTracedWithTheirMethod()
        {
            var logs = NLogCapture.Start();
            try { Fail(); }
            catch (Exception ex) { DiagnosticsTraceQueue.Trace(ex); }
            // An exception that was never thrown has no stack trace, which the expected line shows
            // as "<Unknown>".
            DiagnosticsTraceQueue.Trace(new ArgumentException("never thrown"), TracingLevel.Failure);
            DiagnosticsTraceQueue.Trace(new ArgumentException("off"), TracingLevel.Off);
            Assert.Equal("Warn|VallaraNode|InvalidOperationException in method \"Fail\": broken|broken", logs[0]);
            Assert.Equal("Fatal|VallaraNode|ArgumentException in method \"<Unknown>\": never thrown|never thrown", logs[1]);
            // At Off the exception text is left out of the last field, unlike the Warn and Fatal
            // lines.
            Assert.Equal("Info|VallaraNode|ArgumentException in method \"<Unknown>\": off|", logs[2]);
        }

        [Fact]
        public void TracingEventSourcePrefersAssignedThenStackThenSender()
        {
            // With no source, stack or sender the source is "<unknown>". A sender gives its type's
            // full name, and a stack trace takes precedence over the sender.
            Assert.Equal("<unknown>", new TracingEvent("m").Source);
            Assert.Equal("Calrevel.Tests.CoreDiagnosticsTests", new TracingEvent("m", sender: this).Source);
            var fromStack = new TracingEvent("m", stack: new StackTrace(), sender: this);
            Assert.Equal("Calrevel.Tests.CoreDiagnosticsTests.TracingEventSourcePrefersAssignedThenStackThenSender", fromStack.Source);
            Assert.Equal("TracingEventSourcePrefersAssignedThenStackThenSender", fromStack.SourceShortName);
            fromStack.Source = "Assigned";
            Assert.Equal("Assigned", fromStack.SourceShortName);
            // ToString joins level, the two numbers, source and message with colons.
            Assert.Equal("Warning:3:9:Assigned:m", new TracingEvent("m", TracingLevel.Warning, 3, 9) { Source = "Assigned" }.ToString());
            // An empty machine name is replaced by the local machine's name.
            Assert.Equal(Environment.MachineName, new TracingEvent("m", machineName: "").MachineName);
        }
    }
}
