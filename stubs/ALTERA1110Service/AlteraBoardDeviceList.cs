// Stand-in for the ALTERA board driver (ALTERA1110Service.dll and ALTERA1210Service.dll): the board
// is a device that is not here, so this simulates its boards in memory.
using System;
using System.Collections.Generic;
using Melratia.alteraboard_lib;

namespace ALTERAService
{
    /// <summary>
    /// The driver's device list. Init finds the simulated boards: one, or the number that the
    /// ALTERA_BOARD_COUNT environment variable gives.
    /// </summary>
    public class AlteraBoardDeviceList : IALTERABOARD_DeviceList
    {
        private readonly List<AlteraBoardDevice> devices = new List<AlteraBoardDevice>();

        public uint Init()
        {
            Dispose();
            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable("ALTERA_BOARD_COUNT"), out count)) count = 1;
            for (int i = 0; i < count; i++) devices.Add(new AlteraBoardDevice(new IntPtr(i + 1)));
            return 0;
        }

        public int Count { get { return devices.Count; } }

        public IALTERABOARD_Device Get(int index)
        {
            return devices[index];
        }

        public void Dispose()
        {
            foreach (var device in devices) device.Dispose();
            devices.Clear();
        }
    }
}
