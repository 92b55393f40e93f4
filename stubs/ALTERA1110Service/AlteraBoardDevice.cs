// Stand-in for one board of the ALTERA board driver: BAR registers and DMA memory are kept in
// memory, and the interrupt calls work on bits of the interrupt mask and status values.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melratia.alteraboard_lib;

namespace ALTERAService
{
    /// <summary>
    /// A simulated board. Each interrupt source is one bit of a status value.
    /// </summary>
    public class AlteraBoardDevice : IALTERABOARD_Device
    {
        private const uint Rx1 = 1, Rx2 = 2, UVIOToSBC1 = 4, UVIOToSBC2 = 8, NV12UVIO1 = 16, NV12UVIO2 = 32,
            Tx1 = 64, Tx2 = 128, SBCToUVIO1 = 256, SBCToUVIO2 = 512, BcRx = 1024;
        private const uint Receiver = Rx1 | Rx2 | UVIOToSBC1 | UVIOToSBC2, Transmitter = Tx1 | Tx2 | SBCToUVIO1 | SBCToUVIO2;

        private readonly Dictionary<uint, Dictionary<ulong, uint>> bars = new Dictionary<uint, Dictionary<ulong, uint>>();
        private readonly Dictionary<ulong, byte> memory = new Dictionary<ulong, byte>();
        private readonly Dictionary<IntPtr, IntPtr> lockedBuffers = new Dictionary<IntPtr, IntPtr>();
        private readonly List<IntPtr> readBuffers = new List<IntPtr>();
        private uint interruptMask;
        private USER_INTERRUPT_CALLBACK callback;

        public AlteraBoardDevice(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; set; }

        public void ClearInterruptMask() { interruptMask = 0; }
        public void EnableReceiverInterrupts() { interruptMask |= Receiver; }
        public void EnableNV12Interrupts() { interruptMask |= NV12UVIO1 | NV12UVIO2; }
        public void DisableReceiverInterrupts() { interruptMask &= ~Receiver; }
        public void EnableTransmitterInterrupts() { interruptMask |= Transmitter; }
        public void DisableTransmitterInterrupts() { interruptMask &= ~Transmitter; }
        public void EnableBcRxInterrupt() { interruptMask |= BcRx; }
        /// <summary>
        /// The simulated board raises no interrupts, so none is pending to clear.
        /// </summary>
        public void ClearInterrupts() { }
        public void DisableBcRxInterrupt() { interruptMask &= ~BcRx; }

        public bool WriteMemoryLocation(uint bar, ulong address, uint value)
        {
            if (!bars.ContainsKey(bar)) bars[bar] = new Dictionary<ulong, uint>();
            bars[bar][address] = value;
            return true;
        }

        public uint ReadMemoryLocation(uint bar, ulong address)
        {
            uint value;
            return bars.ContainsKey(bar) && bars[bar].TryGetValue(address, out value) ? value : 0;
        }

        /// <summary>
        /// Stops interrupt delivery and returns 0, the driver's success status.
        /// </summary>
        public uint DisableInterrupts()
        {
            callback = null;
            return 0;
        }

        public uint EnableInterrupts(USER_INTERRUPT_CALLBACK userIntCb, IntPtr pData)
        {
            callback = userIntCb;
            return 0;
        }

        public bool IsEnabledInt() { return callback != null; }

        public bool IsRx1Interrupt(uint value) { return (value & Rx1) != 0; }
        public bool IsRx2Interrupt(uint value) { return (value & Rx2) != 0; }
        public bool IsUVIOToSBC1Interrupt(uint value) { return (value & UVIOToSBC1) != 0; }
        public bool IsUVIOToSBC2Interrupt(uint value) { return (value & UVIOToSBC2) != 0; }
        public bool IsNV12UVIO1Interrupt(uint value) { return (value & NV12UVIO1) != 0; }
        public bool IsNV12UVIO2Interrupt(uint value) { return (value & NV12UVIO2) != 0; }
        public bool IsTx1Interrupt(uint value) { return (value & Tx1) != 0; }
        public bool IsTx2Interrupt(uint value) { return (value & Tx2) != 0; }
        public bool IsSBCToUVIO1Interrupt(uint value) { return (value & SBCToUVIO1) != 0; }
        public bool IsSBCToUVIO2Interrupt(uint value) { return (value & SBCToUVIO2) != 0; }
        public bool IsBcRxInterrupt(uint value) { return (value & BcRx) != 0; }

        public int getBCSyncVal() { return 0; }

        /// <summary>
        /// Opens the board for receiving, transmitting or both, enabling those interrupt sources.
        /// </summary>
        public uint Open(bool isReceiver, bool isTransmitter)
        {
            if (isReceiver) EnableReceiverInterrupts();
            if (isTransmitter) EnableTransmitterInterrupts();
            return 0;
        }

        /// <summary>
        /// Returns unmanaged memory holding the bytes read; the device frees it on Dispose.
        /// </summary>
        public IntPtr ReadMemory(ulong readStartLocation, int length)
        {
            var bytes = new byte[length];
            for (int i = 0; i < length; i++) memory.TryGetValue(readStartLocation + (ulong)i, out bytes[i]);
            IntPtr buffer = Marshal.AllocHGlobal(Math.Max(length, 1));
            Marshal.Copy(bytes, 0, buffer, length);
            readBuffers.Add(buffer);
            return buffer;
        }

        public bool WriteMemory(IntPtr bufferPointer, ulong writeStartLocation, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(bufferPointer, bytes, 0, length);
            for (int i = 0; i < length; i++) memory[writeStartLocation + (ulong)i] = bytes[i];
            return true;
        }

        /// <summary>
        /// Allocates a buffer of memorySize bytes; its address serves as the DMA handle and the
        /// physical address.
        /// </summary>
        public bool LockMemory(ref IntPtr pDataBuffer, uint flags, ref IntPtr pDmaContigRdData, uint memorySize, ref ulong pPhysicalAddress)
        {
            pDataBuffer = Marshal.AllocHGlobal((int)memorySize);
            pDmaContigRdData = pDataBuffer;
            pPhysicalAddress = (ulong)pDataBuffer.ToInt64();
            lockedBuffers[pDmaContigRdData] = pDataBuffer;
            return true;
        }

        public bool UnLockMemory(IntPtr pDmaContigRdData)
        {
            IntPtr buffer;
            if (!lockedBuffers.TryGetValue(pDmaContigRdData, out buffer)) return false;
            Marshal.FreeHGlobal(buffer);
            return lockedBuffers.Remove(pDmaContigRdData);
        }

        public bool SyncIo(IntPtr pDmaContigRdData) { return lockedBuffers.ContainsKey(pDmaContigRdData); }

        public bool SyncCpu(IntPtr pDmaContigRdData) { return lockedBuffers.ContainsKey(pDmaContigRdData); }

        public void Dispose()
        {
            DisableInterrupts();
            foreach (var buffer in lockedBuffers.Values) Marshal.FreeHGlobal(buffer);
            lockedBuffers.Clear();
            foreach (var buffer in readBuffers) Marshal.FreeHGlobal(buffer);
            readBuffers.Clear();
            bars.Clear();
            memory.Clear();
        }
    }
}
