/*
 * Replaces NLog's global configuration with one memory target that takes every level, and returns
 * that target's live list of formatted entries. Test parallelization is off because every test
 * shares this global configuration.
 */
using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calrevel.Tests
{
    /// <summary>Points NLog at a memory target that records "level|logger|message|exception".</summary>
    static class NLogCapture
    {
        public static IList<string> Start()
        {
            var target = new MemoryTarget { Layout = "${level}|${logger}|${message}|${exception}" };
            var config = new LoggingConfiguration();
            config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, target);
            LogManager.Configuration = config;
            return target.Logs;
        }
    }
}
