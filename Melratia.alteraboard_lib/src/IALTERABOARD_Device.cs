/*
 * Defines the contract for a board device. It covers opening the device, reading and writing
 * memory by bar and address, and switching interrupt sources on and off. It also covers locking
 * memory buffers, with separate I/O and CPU sync calls. Interrupts reach user code through
 * USER_INTERRUPT_CALLBACK, and each Is...Interrupt predicate tests a uint value for one source.
 */
using System;

namespace Melratia.alteraboard_lib
{
    /// <summary>
    /// The callback receives the originating device and the interrupt status register value, which
    /// can then be checked with the Is...Interrupt predicates.
    /// </summary>
    public delegate void USER_INTERRUPT_CALLBACK(IALTERABOARD_Device device, UInt32 intStatRegValue);
    public interface IALTERABOARD_Device : IDisposable
    {
        #region properties
        IntPtr Handle { get; set; }
        #endregion
        //windriver specific
        void ClearInterruptMask();
        void EnableReceiverInterrupts();
        void EnableNV12Interrupts();
        void DisableReceiverInterrupts();
        void EnableTransmitterInterrupts();
        void DisableTransmitterInterrupts();
        void EnableBcRxInterrupt();
        void ClearInterrupts();
        void DisableBcRxInterrupt();
        bool WriteMemoryLocation(uint bar, UInt64 address, UInt32 value);
        uint DisableInterrupts();
        bool IsRx1Interrupt(uint value);
        bool IsRx2Interrupt(uint value);
        bool IsUVIOToSBC1Interrupt(uint value);
        bool IsUVIOToSBC2Interrupt(uint value);
        bool IsNV12UVIO1Interrupt(uint value);
        bool IsNV12UVIO2Interrupt(uint value);
        bool IsTx1Interrupt(uint value);
        bool IsTx2Interrupt(uint value);
        bool IsSBCToUVIO1Interrupt(uint value);
        bool IsSBCToUVIO2Interrupt(uint value);
        bool IsBcRxInterrupt(uint value);
        int getBCSyncVal();
        bool IsEnabledInt();
        uint Open(bool isReceiver, bool isTransmitter);
        uint ReadMemoryLocation(uint bar, UInt64 address);
        IntPtr ReadMemory(UInt64 readStartLocation, int length);
        bool WriteMemory(IntPtr bufferPointer, UInt64 writeStartLocation, int length);
        uint EnableInterrupts(USER_INTERRUPT_CALLBACK userIntCb, IntPtr pData);
        /// <summary>
        /// Because these parameters are passed by ref, the implementation can hand back the buffer
        /// pointer, the contiguous region pointer and the physical address to the caller.
        /// </summary>
        bool LockMemory(ref IntPtr pDataBuffer, uint flags, ref IntPtr pDmaContigRdData, uint memorySize, ref UInt64 pPhysicalAddress);
        bool UnLockMemory(IntPtr pDmaContigRdData);
        bool SyncIo(IntPtr pDmaContigRdData);
        bool SyncCpu(IntPtr pDmaContigRdData);
    }
}
