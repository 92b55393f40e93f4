/*
 * Wraps a raw IPv4 socket for IGMP and turns its asynchronous receives into calls of the
 * endReceive callback with a byte count. The constructor binds to the host's first IPv4 address
 * and switches on receive-all. BeginReceive then posts one receive, and ReceiveCallback routes its
 * completion back to the owning instance. A failure to post or to end a receive is reported as 0
 * bytes, which callers use as the end signal.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Calrevel.Network
{
    public class IgmpSocket : IDisposable
    {
        #region IDisposable Implementation

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~IgmpSocket()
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
                    // Shutdown can throw on a raw, unconnected socket, and Close still runs after
                    // it.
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

        public static string GetLocalIPAddress()
        {
            // Returns the first InterNetwork address in the DNS entry for the host name. IPv6
            // entries are skipped, and a host without an IPv4 address throws.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }


        public IgmpSocket(EndIOCallbacks callbacks)
        {
            this.callbacks = callbacks;

            socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Igmp);
            if (null != socket)
            {
                try
                {
                    // Port 0 is used because raw sockets have no ports, and the address picks the
                    // interface.
                    socket.Bind(new IPEndPoint(IPAddress.Parse(GetLocalIPAddress()), 0));
                    byte[] receiveAllOn = BitConverter.GetBytes(1);
                    // ReceiveAll with the value 1 asks the stack to deliver every IP packet
                    // arriving on the bound interface, not just those addressed to this socket.
                    socket.IOControl(IOControlCode.ReceiveAll, receiveAllOn, receiveAllOn);
                }
                catch (Exception)
                {
                    // The raw socket is closed before the failure reaches the caller.
                    socket.Close();
                    throw;
                }
            }
        }
        public void BeginReceive(byte[] receiveBuffer, int offset, int size)
        {
            try
            {
                socket.BeginReceive(receiveBuffer, offset, size, SocketFlags.None, new AsyncCallback(ReceiveCallback), this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // A failed post is reported as a zero-byte completion, on the caller's own thread.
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
            // The callback is static, and the instance comes from the state passed to
            // BeginReceive.
            IgmpSocket state = (IgmpSocket)ar.AsyncState;
            state.ReceiveComplete(ar);
        }
        private void ReceiveComplete(IAsyncResult ar)
        {
            int bytesRead = 0;

            try
            {
                // An exception here, such as after Dispose has closed the socket, leaves bytesRead
                // at 0.
                bytesRead = socket.EndReceive(ar);
            }
            catch (Exception)
            {
            }

            SendEndReceiveNotification(bytesRead);
        }
    }
}
