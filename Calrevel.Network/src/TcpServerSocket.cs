/*
 * Listens on several TCP endpoints at once, one non-blocking socket per ListenerPortHandler, and
 * hands each accepted connection to that handler's newSocketAcceptedHandler. The constructor binds
 * and listens on every endpoint first, then posts one accept on each. AcceptCallback matches a
 * completed accept to its Listener by local endpoint, calls the handler, and posts the next
 * accept, so each endpoint has one accept outstanding. Dispose closes every listening socket,
 * which makes the pending accepts fail and ends their loops.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Calrevel.Network
{
    public class TcpServerSocket : IDisposable
    {
        #region IDisposable Implementation

        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TcpServerSocket()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Only the listening sockets are closed here. Accepted sockets were handed to the
                // handlers and stay open.
                foreach (var listener in listeners)
                {
                    try
                    {
                        listener.listener.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception) { /** already shutdown, close will cleanup **/ }
                    try
                    {
                        listener.listener.Close();
                    }
                    catch (Exception) { /** already closed **/ }
                    listener.listener.Dispose();
                }
            }

            // Indicate that the instance has been disposed.
            _disposed = true;
        }

        #endregion IDisposable Implementation

        /// <summary>
        /// Passed to Listen as the length of the queue of pending connections for each endpoint.
        /// </summary>
        private const int BACKLOG = 1000;

        private class Listener
        {
            public Socket listener = null;
            public ListenerPortHandler listenerPortHandler = null;

            public Listener(ListenerPortHandler listenerPortHandler)
            {
                this.listenerPortHandler = listenerPortHandler;
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.Blocking = false;
                // Bind throws if the endpoint cannot be used, and the constructor's catch then
                // closes the listeners created so far.
                listener.Bind(listenerPortHandler.ipEndPoint);
                listener.Listen(BACKLOG);
            }

            public void BeginAccept(AsyncCallback acceptCallback)
            {
                // The listening socket itself is passed as the async state, so AcceptCallback
                // knows which endpoint completed.
                listener.BeginAccept(acceptCallback, listener);
            }
        }

        private List<Listener> listeners = new List<Listener>();

        public TcpServerSocket(List<ListenerPortHandler> listenerPortHandlers)
        {
            try
            {
                foreach (var listenerPortHandler in listenerPortHandlers)
                {
                    listeners.Add(new Listener(listenerPortHandler));
                }

                // Every bind finishes before any accept is posted, so a failing bind leaves no
                // accept outstanding.
                foreach (var listener in listeners)
                {
                    listener.BeginAccept(AcceptCallback);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // The endpoints bound before the failure are released.
                    listeners.ForEach(l => l.listener.Close());
                    listeners.Clear();
                }
                catch (Exception)
                {
                }
                // The original exception reaches the caller after cleanup, and any errors from the
                // cleanup are discarded.
                throw ex;
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            Socket socketListener = (Socket)ar.AsyncState;

            // EndAccept throws once Dispose has closed the socket, which ends this endpoint's
            // accept loop. A failed accept or a handler that throws posts the next accept in the
            // catch below.
            try 
            {
                Socket acceptedSocket = socketListener.EndAccept(ar);
                // Matching compares the configured endpoint with LocalEndPoint. An endpoint
                // configured with port 0 binds to a different port, finds no match, closes the
                // client and stops accepting.
                Listener listener = listeners.Find(l => l.listenerPortHandler.ipEndPoint.Equals(socketListener.LocalEndPoint));

                if (null == listener) 
                {
                    acceptedSocket.Close();
                    return;
                }
                
                // The handler runs inside this callback before the next accept is posted, so a
                // slow handler delays accepts on this endpoint only.
                listener.listenerPortHandler.newSocketAcceptedHandler(acceptedSocket);

                listener.BeginAccept(AcceptCallback);
            }
            catch (Exception)
            {
                // Dispose sets _disposed only after closing the sockets, so a re-post that happens
                // in between throws and the inner catch ends the loop.
                if (!_disposed)
                {
                    try
                    {
                        socketListener.BeginAccept(AcceptCallback, socketListener);
                    }
                    catch (Exception) { /** closed by Dispose **/ }
                }
            }

        }
    }
}
