using System;
using System.Runtime.InteropServices;

namespace Calrevel.Vallara.Timestamp.MineTro
{
    /// <summary>
    /// The native helpers NTPTimestamp calls: allocation, freeing, and construction and
    /// destruction of NTPTimestampImpl in unmanaged memory.
    /// </summary>
    internal static unsafe class NTPTimestampNative
    {
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Returns unmanaged memory of the given size, or null when none can be had.
        /// </summary>
        public static void* @new(uint size)
        {
            try
            {
                return Marshal.AllocHGlobal((int)size).ToPointer();
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
        }

        public static void delete(void* p)
        {
            Marshal.FreeHGlobal(new IntPtr(p));
        }

        /// <summary>
        /// Stamps the struct with the current time in NTP form and returns it.
        /// </summary>
        public static NTPTimestampImpl* NTPTimestampImpl_ctor(NTPTimestampImpl* impl)
        {
            long ticks = (DateTime.UtcNow - NtpEpoch).Ticks;
            impl->Seconds = (uint)(ticks / TimeSpan.TicksPerSecond);
            impl->Fraction = (uint)((ticks % TimeSpan.TicksPerSecond) * 4294967296L / TimeSpan.TicksPerSecond);
            return impl;
        }

        public static void NTPTimestampImpl_dtor(NTPTimestampImpl* impl)
        {
            impl->Seconds = 0;
            impl->Fraction = 0;
        }
    }
}
