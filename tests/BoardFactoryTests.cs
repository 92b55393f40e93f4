using System;
using System.IO;
using System.Runtime.InteropServices;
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
            for (int i = 0; i < expected.Length; i += 2)
            {
                using (var list = Factory.CreateDeviceList(expected[i]))
                {
                    Assert.Equal(expected[i + 1], list.GetType().Assembly.GetName().Name);
                    Assert.Equal(0u, list.Init());
                    Assert.Equal(1, list.Count);
                    var device = list.Get(0);
                    Assert.True(device.WriteMemoryLocation(2, 0x40, 0xCAFE));
                    Assert.Equal(0xCAFEu, device.ReadMemoryLocation(2, 0x40));

                    var data = new byte[] { 1, 2, 3, 4 };
                    IntPtr buffer = Marshal.AllocHGlobal(4);
                    Marshal.Copy(data, 0, buffer, 4);
                    Assert.True(device.WriteMemory(buffer, 0x1000, 4));
                    Marshal.FreeHGlobal(buffer);
                    var read = new byte[4];
                    Marshal.Copy(device.ReadMemory(0x1000, 4), read, 0, 4);
                    Assert.Equal(data, read);

                    Assert.True(device.IsRx2Interrupt(2));
                    Assert.False(device.IsTx1Interrupt(2));
                }
            }
        }

        [Fact]
        public void DefaultAndUnknownVersionsGiveNoList()
        {
            Assert.Null(Factory.CreateDeviceList());
            Assert.Null(Factory.CreateDeviceList("12.0.0.0"));
        }
    }
}
