/*
 * Wraps a connected TCP socket and reports its asynchronous receives and sends as byte counts
 * through the endReceive and endSend callbacks. BeginReceive and BeginSend each post one
 * operation. The static callbacks get the instance back from AsyncState and call EndReceive or
 * EndSend. A count of zero stands for an orderly close by the peer, a failure to post, or a
 * failure to complete, so callers cannot tell these apart. After Dispose the socket is null, and
 * any further operation reports 0.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Calrevel.Network
{
    public class TcpAcceptedClientSocket : IDisposable
    {
        #region IDisposable Implementation

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TcpAcceptedClientSocket()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // On the finalizer path the socket calls are skipped, and the reference is only
            // dropped.
            if (disposing && (socket != null))
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception) { /** already shutdown, close will cleanup **/ }
                try
                {
                    socket.Close();
                }
                catch (Exception) { /** already closed **/ }
                socket.Dispose();
            }

            // Indicate that the instance has been disposed.
            _disposed = true;
            socket = null;
        }

        #endregion IDisposable Implementation

        protected Socket socket;
        protected EndIOCallbacks callbacks;

        public TcpAcceptedClientSocket(Socket acceptedSocket, EndIOCallbacks callbacks)
        {
            socket = acceptedSocket;
            this.callbacks = callbacks;
        }

        /// <summary>
        /// Leaves socket null for a derived class to set before any I/O. Until then, every
        /// operation reports 0 and RemoteEndPoint throws.
        /// </summary>
        protected TcpAcceptedClientSocket(EndIOCallbacks callbacks)
        {
            this.callbacks = callbacks;
        }

        public EndPoint RemoteEndPoint
        {
            get
            {
                // Throws NullReferenceException after Dispose, because socket is then null.
                return socket.RemoteEndPoint;
            }
        }

        // Receive
        public void BeginReceive(byte[] receiveBuffer, int offset, int size)
        {
            try
            {
                // The caller must not reuse receiveBuffer until endReceive has been called for
                // this receive.
                socket.BeginReceive(receiveBuffer, offset, size, SocketFlags.None, new AsyncCallback(ReceiveCallback), this);
            }
            catch (Exception)
            {
                // Posting failures, including a null socket, come back as a zero-byte receive on
                // the caller's thread.
                SendEndReceiveNotification(0);
            }
        }

        private void SendEndReceiveNotification(int bytesRead)
        {
            if (callbacks.endReceive != null)
            {
                callbacks.endReceive(bytesRead);
            }
        }

        private static void ReceiveCallback(IAsyncResult ar)
        {
            TcpAcceptedClientSocket state = (TcpAcceptedClientSocket)ar.AsyncState;
            state.ReceiveComplete(ar);
        }
        private void ReceiveComplete(IAsyncResult ar)
        {
            int bytesRead = 0;

            try
            {
                // EndReceive returns 0 once the peer has shut down its sending side, and an
                // exception also leaves 0.
                bytesRead = socket.EndReceive(ar);
            }
            catch (Exception)
            {
            }

            SendEndReceiveNotification(bytesRead);
        }


        // Send
        public void BeginSend(byte[] sendBuffer)
        {
            // Sends the whole array, starting at offset 0.
            BeginSend(sendBuffer, 0, sendBuffer.Length);
        }

        public void BeginSend(byte[] sendBuffer, int offset, int bytesToSend)
        {
            try
            {
                socket.BeginSend(sendBuffer, offset, bytesToSend, SocketFlags.None, new AsyncCallback(SendCallback), this);
            }
            catch (Exception)
            {
                SendEndSendNotification(0);
            }
        }

        private void SendEndSendNotification(int bytesSent)
        {
            if (callbacks.endSend != null)
            {
                callbacks.endSend(bytesSent);
            }
        }

        private static void SendCallback(IAsyncResult ar)
        {
            TcpAcceptedClientSocket state = (TcpAcceptedClientSocket)ar.AsyncState;
            state.SendComplete(ar);
        }
        private void SendComplete(IAsyncResult ar)
        {
            int bytesSent = 0;
            try
            {
                // The count from EndSend is passed on unchanged, and any bytes not sent are not
                // resent.
                bytesSent = socket.EndSend(ar);
            }
            catch (Exception)
            {
            }

            SendEndSendNotification(bytesSent);

        }
    }
}
