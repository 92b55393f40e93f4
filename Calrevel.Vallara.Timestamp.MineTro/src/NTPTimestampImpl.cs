using System.Runtime.InteropServices;

namespace Calrevel.Vallara.Timestamp.MineTro
{
    /// <summary>
    /// The unmanaged half of NTPTimestamp: 32 bytes, the size Startup allocates, holding the NTP
    /// timestamp (RFC 5905: seconds since 1900-01-01 UTC and a 32-bit fraction of a second) taken
    /// when it is constructed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct NTPTimestampImpl
    {
        public uint Seconds;
        public uint Fraction;
    }
}
