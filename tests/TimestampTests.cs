/*
 * Calls NTPTimestamp's Shutdown before any Startup, again after it, twice in a row and then
 * Dispose, and requires that none of these steps throws.
 */
using System;
using Calrevel.Vallara.Timestamp.MineTro;
using Xunit;

namespace Calrevel.Tests
{
    public class TimestampTests
    {
        [Fact]
        public void StartupAndShutdownRunAndRepeatedShutdownIsHarmless()
        {
            var timestamp = new NTPTimestamp();
            foreach (Action step in new Action[] { timestamp.Shutdown, timestamp.Startup, timestamp.Shutdown, timestamp.Shutdown, timestamp.Dispose })
                Assert.Null(Record.Exception(step));
        }
    }
}
