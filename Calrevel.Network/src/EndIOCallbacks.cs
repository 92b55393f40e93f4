/*
 * Bundles completion delegates for connect, receive, send and disconnect; the connector socket
 * passes null to endConnect or endDisconnect on failure.
 */
using System;
using System.Net.Sockets;
using Calrevel.ThreadWrapper;

namespace Calrevel.Network
{
    public class EndIOCallbacks
    {
        public Action<IAsyncResult> endConnect;
        public Action<int> endReceive;
        public Action<byte[]> endReceiveBuffer;
        public Action<int> endSend;
        public Action<IAsyncResult> endDisconnect;
    }
}
