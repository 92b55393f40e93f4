/*
 * Opens an outgoing IPv4 TCP connection to a fixed endpoint and later disconnects it, reporting
 * each outcome through the callbacks object's endConnect and endDisconnect delegates, with null on
 * failure. BeginConnect also sends an ICMP ping whose result is only logged. Static completion
 * handlers recover the instance from the async state and forward to instance methods that end the
 * operation and notify. ConnectSync and DisconnectSync wait on the async handle with a timeout
 * and, if it expires, wait again without one before returning false.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Calrevel.Logging;
using Calrevel.ThreadWrapper;
using System.Net.NetworkInformation;

namespace Calrevel.Network
{
    /// <summary>
    /// The constructor creates the socket itself; socket and callbacks are members of the base
    /// class.
    /// </summary>
    public class TcpConnectorClientSocket : TcpAcceptedClientSocket
    {
        IPEndPoint remoteEndPoint;
        /// <summary>
        /// One Ping per instance; its handler is attached once in the constructor, and SendAsync's
        /// user state carries this instance back.
        /// </summary>
        Ping remotePing;

        public TcpConnectorClientSocket(IPEndPoint remoteEndPoint, EndIOCallbacks callbacks)
            : base(callbacks)
        {
            // Create tcp socket.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            this.remoteEndPoint = remoteEndPoint;
            this.remotePing = new Ping();
            remotePing.PingCompleted += remotePing_PingCompleted;
        }

        /// <summary>
        /// Static, so the instance is recovered from UserState, which BeginPing sets to this.
        /// </summary>
        static void remotePing_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            TcpConnectorClientSocket tcpSocket = (TcpConnectorClientSocket)e.UserState;
            tcpSocket.PingCompleted(e.Reply);
        }

        void PingCompleted(PingReply pingReply)
        {
            // Ping runs alongside the connect and only logs; its result never affects connect
            // success. A ping that failed with an error or was cancelled has no reply.
            if (pingReply != null && pingReply.Status == IPStatus.Success)
                VLogger.Skills.LogInformation("Ping to {0} successfull.", pingReply.Address);
            else
                VLogger.Skills.LogWarning("Ping to {0} failed with status {1} !!!", pingReply?.Address ?? remoteEndPoint.Address, pingReply?.Status);
        }

        public IAsyncResult BeginConnect()
        {
            IAsyncResult iar = null;

            try
            {
                // The ping starts first; BeginPing catches its own exceptions, so a failing ping
                // does not stop the connect.
                BeginPing();

                // Connect async.
                iar = socket.BeginConnect(remoteEndPoint, new AsyncCallback(ConnectCallback), this);
            }
            catch (Exception exc)
            {
                VLogger.Default.LogError(exc, "Exception while BeginConnect.");

                // Null tells endConnect listeners the connect never started, and the caller gets a
                // null result.
                SendEndConnectNotification(null);
            }

            return iar;
        }

        void BeginPing()
        {
            try
            {
                remotePing.SendAsync(remoteEndPoint.Address, this);
            }
            catch (Exception exc)
            {
                VLogger.Default.LogError(exc, "Exception while BeginPingSend.");
            }
        }

        /// <summary>
        /// A signaled handle means the attempt finished, whether or not it succeeded; the outcome
        /// itself reaches endConnect. For example, a refused connection that fails after 50 ms with
        /// the default 30000 ms timeout still returns true.
        /// </summary>
        public bool ConnectSync(int milliSecondsTimeout = 30000)
        {
            IAsyncResult ar = BeginConnect();
            // BeginConnect threw and has already sent null to endConnect.
            if (ar == null)
                return false;

            // Time-out waiting.
            bool signaled = ar.AsyncWaitHandle.WaitOne(milliSecondsTimeout);
            if (signaled) // no time-out
                return true;

            // Time-out occur.
            try
            {
                // On timeout this blocks until the connect finishes and false is returned. The
                // connect is ended by ConnectCallback alone, which tells the listeners.
                ar.AsyncWaitHandle.WaitOne();
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Connect outcomes pass through here: the result on success, null when starting or ending
        /// the connect threw.
        /// </summary>
        void SendEndConnectNotification(IAsyncResult ar)
        {
            if (callbacks.endConnect != null)
                callbacks.endConnect(ar);
        }

        /// <summary>
        /// The instance travels as the async state given to socket.BeginConnect.
        /// </summary>
        static void ConnectCallback(IAsyncResult ar)
        {
            // Get the TcpConnectorSocket object from the async state.
            TcpConnectorClientSocket tcpSocket = (TcpConnectorClientSocket)ar.AsyncState;

            tcpSocket.ConnectComplete(ar);
        }

        void ConnectComplete(IAsyncResult ar)
        {
            try
            {
                // EndConnect throws if the connect failed, which sends the null notification below
                // instead.
                socket.EndConnect(ar);

                SendEndConnectNotification(ar);
            }
            catch (Exception exc)
            {
                VLogger.Default.LogError(exc, "Exception while ConnectCallback.");

                SendEndConnectNotification(null);
            }
        }

        public IAsyncResult BeginDisconnect()
        {
            IAsyncResult iar = null;
            try
            {
                // Passing true allows the socket to be reused for a later connect.
                iar = socket.BeginDisconnect(true, new AsyncCallback(DisconnectCallback), this);
            }
            catch (Exception exc)
            {
                VLogger.Default.LogError(exc, "Exception while BeginDisconnect.");

                // Null tells endDisconnect listeners the disconnect never started.
                SendEndDisconnectNotification(null);
            }
            return iar;
        }
        /// <summary>
        /// Same contract as ConnectSync: after a timeout it waits for the disconnect to finish,
        /// which DisconnectCallback ends.
        /// </summary>
        public bool DisconnectSync(int milliSecondsTimeout = 30000)
        {
            IAsyncResult ar = BeginDisconnect();
            // BeginDisconnect threw and has already sent null to endDisconnect.
            if (ar == null)
                return false;

            //Time-out waiting.
            bool signaled = ar.AsyncWaitHandle.WaitOne(milliSecondsTimeout);
            if (signaled) // no time-out
                return true;

            //Time-out occur.
            ar.AsyncWaitHandle.WaitOne();

            // Reached only after the timed wait expired and the untimed wait then returned.
            return false;
        }
        /// <summary>
        /// Disconnect outcomes pass through here: the result on success, null when starting or
        /// ending the disconnect threw.
        /// </summary>
        void SendEndDisconnectNotification(IAsyncResult ar)
        {
            if (callbacks.endDisconnect != null)
                callbacks.endDisconnect(ar);
        }
        /// <summary>
        /// The instance travels as the async state given to socket.BeginDisconnect.
        /// </summary>
        static void DisconnectCallback(IAsyncResult ar)
        {
            // Get the TcpConnectorSocket object from the async state.
            TcpConnectorClientSocket tcpSocket = (TcpConnectorClientSocket)ar.AsyncState;

            tcpSocket.DisconnectComplete(ar);
        }
        void DisconnectComplete(IAsyncResult ar)
        {
            try
            {
                // EndDisconnect throws if the disconnect failed, which sends null below instead of
                // the result.
                socket.EndDisconnect(ar);

                SendEndDisconnectNotification(ar);
            }
            catch (Exception exc)
            {
                VLogger.Default.LogError(exc, "Exception while DisconnectCallback.");

                SendEndDisconnectNotification(null);
            }
        }
    }
}
