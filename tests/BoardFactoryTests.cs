using Melratia.alteraboard_lib;
using Xunit;

namespace Calrevel.Tests
{
    public class BoardFactoryTests
    {
        [Fact]
        public void EachDriverVersionGivesAListFromItsOwnDriver()
        {
            var expected = new[] { "11.1.0.0", "ALTERA1110Service", "1.0.0.0", "ALTERA1210Service" };
            // The expected array holds pairs of version and assembly name, which is why the loop
            // steps by 2.
            for (int i = 0; i < expected.Length; i += 2)
            {
                using (var list = Factory.CreateDeviceList(expected[i]))
                {
                    Assert.Equal(expected[i + 1], list.GetType().Assembly.GetName().Name);
                    Assert.Equal(0u, list.Init());
                    Assert.Equal(1, list.Count);
                    Assert.NotNull(list.Get(0));
                }
            }
        }

        [Fact]
        public void DefaultVersionGivesThe1110DriverAndUnknownVersionsGiveNoList()
        {
            using (var list = Factory.CreateDeviceList())
                Assert.Equal("ALTERA1110Service", list.GetType().Assembly.GetName().Name);
            Assert.Null(Factory.CreateDeviceList("12.0.0.0"));
        }
    }
}
