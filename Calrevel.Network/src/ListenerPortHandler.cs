/*
 * Pairs an IP endpoint to listen on with a delegate that takes an accepted socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Calrevel.Network
{
    public class ListenerPortHandler
    {
        public IPEndPoint ipEndPoint;
        public Action<System.Net.Sockets.Socket> newSocketAcceptedHandler;
    }
}
