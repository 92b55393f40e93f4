/*
 * Counts IGMP messages seen on this host by listening on a raw IGMP socket and classifying each
 * received packet by its type byte. The constructor starts the active object, creates an
 * IgmpSocket whose receive completion calls OnReceiveComplete, and posts the first receive into
 * receiveBuffer. Each completion is passed to RunTask, which runs DoOnReceiveComplete; that method
 * parses the buffer, bumps one counter and posts the next receive, so one receive is outstanding
 * at a time and the single buffer is reused. A zero-byte completion ends the loop and sets IsDone.
 */
using System;
using System.Net;
using Calrevel.Logging;
using Calrevel.ThreadWrapper;

namespace Calrevel.Network
{
    public class IgmpListener : ActiveObject, IDisposable
    {
        private bool _disposed = false;

        private TraceQueue Log = new TraceQueue("VallaraNode");

        /// <summary>
        /// One 8192-byte buffer is shared by every receive, so parsing must finish before the next
        /// receive is posted into it.
        /// </summary>
        private byte[] receiveBuffer = new byte[1024 * 8];

        private int membershipQueryCount = 0;
        private int membershipReportv1Count = 0;
        private int membershipReportv2Count = 0;
        private int membershipReportv3Count = 0;
        private int membershipLeaveCount = 0;

        /// <summary>
        /// Counts down the packets still to be parsed. The constructor overwrites the -1
        /// initializer, and with the default argument of 0 packets are received but never
        /// classified until the property raises it. For example, 3 classifies the next three
        /// packets and after that only re-posts receives.
        /// </summary>
        private int maxIgmpMembershipReports = -1;

        private IgmpSocket igmpSocket;
        private bool isDone = false;

        public IgmpListener(int maxIgmpMembershipReports = 0)
        {
            StartupActiveObject("IgmpListener");

            this.maxIgmpMembershipReports = maxIgmpMembershipReports;

            EndIOCallbacks endIOCallbacks = new EndIOCallbacks();
            endIOCallbacks.endReceive = OnReceiveComplete;
            igmpSocket = new IgmpSocket(endIOCallbacks);

            igmpSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length);
        }

        public int MaxIgmpMembershipReports
        {
            get
            {
                return maxIgmpMembershipReports;
            }
            set
            {
                maxIgmpMembershipReports = value;
            }
        }

        public bool MulticastReady
        {
            get
            {
                // This is true once a query and at least one v2 or v3 report have been counted.
                // The counters only grow, so it then stays true.
                return (membershipQueryCount > 0) && ((membershipReportv2Count > 0) || (membershipReportv3Count > 0));
            }
        }

        public int MembershipQueryCount
        {
            get
            {
                return membershipQueryCount;
            }
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~IgmpListener()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Shutdown the base class first, so no queued receive can still use the socket.
            base.ShutdownActiveObject();

            // On the finalizer path, where disposing is false, the socket is left to its own
            // finalizer.
            if (disposing)
            {
                igmpSocket.Dispose();
                igmpSocket = null;
            }

            // Indicate that the instance has been disposed.
            _disposed = true;
        }

        #endregion IDisposable Implementation

        public void OnReceiveComplete(int bytesReceived)
        {
            var commandResult = new ActiveObject.CommandResult { Success = false };

            RunTask(
                () => { return new ActiveObject.CommandResult { Success = DoOnReceiveComplete(bytesReceived) }; },
                commandResult
            );
        }

        private bool DoOnReceiveComplete(int bytesReceived)
        {
            // Zero means the peer closed or IgmpSocket turned a failure into 0. No receive is
            // posted after this, so listening ends here.
            if (bytesReceived == 0)
            {
                isDone = true;
                return false;
            }

            if (maxIgmpMembershipReports > 0)
            {
                maxIgmpMembershipReports--;

                // A raw receive puts the IPv4 header ahead of the IGMP message, and the type is
                // taken from byte 24 of that buffer.
                int igmpTypeOffset = 24;

                try
                {
                    IgmpType igmpType = (IgmpType)receiveBuffer[igmpTypeOffset];

                    Log.Info("Received IGMP packet type {0}", igmpType);
                    switch (igmpType)
                    {
                        case IgmpType.MembershipLeave:
                            ++membershipLeaveCount;
                            break;
                        case IgmpType.MembershipQuery:
                            ++membershipQueryCount;
                            // Bytes 12 to 15 of the IPv4 header hold the source address. On a
                            // little-endian host, reading them with BitConverter and passing the
                            // value to IPAddress prints them in wire order.
                            Log.Info("Queryer Unicast Address {0}", new IPAddress(BitConverter.ToUInt32(receiveBuffer, 12)).ToString());
                            break;
                        case IgmpType.MembershipReportv1:
                            ++membershipReportv1Count;
                            break;
                        case IgmpType.MembershipReportv2:
                            ++membershipReportv2Count;
                            // The group address follows the one-byte type, one-byte max response
                            // time and two-byte checksum, so it starts four bytes after the type
                            // byte, at 28.
                            Log.Info("\tfor multicast {0}", new IPAddress(BitConverter.ToUInt32(receiveBuffer, 28)).ToString());
                            break;
                        case IgmpType.MembershipReportv3:
                            ++membershipReportv3Count;
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A parse error is logged and swallowed, and the receive below is still
                    // posted.
                    Log.ErrorException("ERROR in IGMP Listener", ex);
                }
            }

            // The receive is posted only after parsing, so the next packet cannot overwrite
            // receiveBuffer while it is being read.
            igmpSocket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length);

            return true;
        }

        public bool IsDone { get { return isDone; } set { isDone = value; } }
    }
}
