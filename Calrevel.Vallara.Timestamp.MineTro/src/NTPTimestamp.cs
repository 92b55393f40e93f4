/*
 * Wraps a native object held by a pointer: Startup requests a block of size 32 from the native
 * allocator, runs the native constructor on it and keeps the result. Shutdown runs the native
 * destructor, frees the block and clears the pointer. Dispose goes through Shutdown.
 */
using System;

namespace Calrevel.Vallara.Timestamp.MineTro
{
    public class NTPTimestamp
        : IDisposable
    {
        private unsafe NTPTimestampImpl* m_pImpl;

        public NTPTimestamp()
        {
        }


        public unsafe void Startup()
        {
            NTPTimestampImpl* allocatedImpl;
            NTPTimestampImpl* constructedImpl;

            allocatedImpl = (NTPTimestampImpl*)(NTPTimestampNative.@new(32u));
            bool constructed = false;
            try
            {
                // A failed allocation leaves the pointer null, so Shutdown then does nothing.
                if(allocatedImpl == null)
                {
                    constructedImpl = null;
                    constructed = true;
                }
                else
                {
                    constructedImpl = NTPTimestampNative.NTPTimestampImpl_ctor(allocatedImpl);
                    constructed = true;
                }
            }
            finally
            {
                // Reached only when the constructor throws: the raw block is freed and the
                // exception passes on, leaving m_pImpl unchanged.
                if(constructed == false)
                {
                    NTPTimestampNative.delete(allocatedImpl);
                }
            }
            m_pImpl = constructedImpl;
        }


        public unsafe void Shutdown()
        {
            if(m_pImpl != null)
            {
                NTPTimestampNative.NTPTimestampImpl_dtor(m_pImpl);
                NTPTimestampNative.delete(m_pImpl);
                // Nulling makes a second Shutdown or Dispose a no-op.
                m_pImpl = null;
            }
        }


        protected virtual void Dispose (bool disposing)
        {
            // Releases the native block that Startup made, if Shutdown has not already.
            Shutdown();
        }

        public void Dispose ()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
