/*
 * Exposes Init, a device Count and access to devices by index, and is disposable.
 */
using System;

namespace Melratia.alteraboard_lib
{
    public interface IALTERABOARD_DeviceList : IDisposable
    {
        uint Init();
        int Count { get; }
        IALTERABOARD_Device Get(int index);
    }
}
