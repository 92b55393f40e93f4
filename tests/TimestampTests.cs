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
            timestamp.Shutdown();
            timestamp.Startup();
            timestamp.Shutdown();
            timestamp.Shutdown();
            timestamp.Dispose();
        }
    }
}
