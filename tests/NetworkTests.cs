/*
 * Exercises TcpServerSocket, TcpConnectorClientSocket and TcpAcceptedClientSocket over loopback.
 * Completion callbacks push strings or objects into blocking collections, and Take waits on them
 * so the test thread sees asynchronous results in order. The tests cover send and receive in both
 * directions, failed and zero-timeout connects, binding conflicts and a throwing accept handler.
 * Every server is disposed so its port is free again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Calrevel.Network;
using Xunit;

namespace Calrevel.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Binds to port 0 so the system picks an unused port, reads that port, then releases it
        /// for the code under test to bind.
        /// </summary>
        static IPEndPoint FreeEndPoint()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new IPEndPoint(IPAddress.Loopback, port);
        }

        static T Take<T>(BlockingCollection<T> events)
        {
            T item;
            // A missing callback fails the test after five seconds instead of hanging it.
            Assert.True(events.TryTake(out item, 5000), "no callback within 5 s");
            return item;
        }

        [Fact]
        public void ServerAcceptsAndConnectorTalksToTheAcceptedSocket()
        {
            var endPoint = FreeEndPoint();
            var accepted = new BlockingCollection<Socket>();
            var serverEvents = new BlockingCollection<string>();
            var clientEvents = new BlockingCollection<string>();
            // The accept handler only queues the raw socket; the test wraps it itself once it
            // arrives.
            var server = new TcpServerSocket(new List<ListenerPortHandler> { new ListenerPortHandler { ipEndPoint = endPoint, newSocketAcceptedHandler = accepted.Add } });
            var connector = new TcpConnectorClientSocket(endPoint, new EndIOCallbacks
            {
                endConnect = ar => clientEvents.Add(ar == null ? "connect failed" : "connected"),
                endReceive = n => clientEvents.Add("received " + n),
                endSend = n => clientEvents.Add("sent " + n),
                endDisconnect = ar => clientEvents.Add(ar == null ? "disconnect failed" : "disconnected"),
            });
            try
            {
                // The synchronous connect still raises endConnect, which the next line consumes.
                Assert.True(connector.ConnectSync(5000));
                Assert.Equal("connected", Take(clientEvents));
                var serverSide = new TcpAcceptedClientSocket(Take(accepted), new EndIOCallbacks
                {
                    endReceive = n => serverEvents.Add("received " + n),
                    endSend = n => serverEvents.Add("sent " + n),
                });

                var serverBuffer = new byte[64];
                // The receive is posted before the client sends, so the five bytes land in
                // serverBuffer at offset 0.
                serverSide.BeginReceive(serverBuffer, 0, serverBuffer.Length);
                connector.BeginSend(Encoding.ASCII.GetBytes("hello"));
                Assert.Equal("sent 5", Take(clientEvents));
                Assert.Equal("received 5", Take(serverEvents));
                Assert.Equal("hello", Encoding.ASCII.GetString(serverBuffer, 0, 5));

                var clientBuffer = new byte[64];
                connector.BeginReceive(clientBuffer, 0, clientBuffer.Length);
                // Offset 3 and count 5 send only "there" out of "hi there", which is why both
                // sides report 5 bytes.
                serverSide.BeginSend(Encoding.ASCII.GetBytes("hi there"), 3, 5);
                Assert.Equal("sent 5", Take(serverEvents));
                Assert.Equal("received 5", Take(clientEvents));
                Assert.Equal("there", Encoding.ASCII.GetString(clientBuffer, 0, 5));

                Assert.True(connector.DisconnectSync(5000));
                Assert.Equal("disconnected", Take(clientEvents));
                serverSide.Dispose();
            }
            finally
            {
                connector.Dispose();
                server.Dispose();
            }

            // Once the server is disposed the port no longer accepts, so a plain TcpClient connect
            // must fail.
            using (var late = new TcpClient())
            {
                Assert.ThrowsAny<SocketException>(() => late.Connect(endPoint));
            }
        }

        [Fact]
        public void ConnectingWhereNobodyListensReportsNullAndLogs()
        {
            var logs = NLogCapture.Start();
            var results = new BlockingCollection<IAsyncResult[]>();
            using (var connector = new TcpConnectorClientSocket(FreeEndPoint(), new EndIOCallbacks { endConnect = ar => results.Add(new[] { ar }) }))
            {
                connector.BeginConnect();
                // A connect to a port with no listener ends with a null IAsyncResult passed to
                // endConnect instead of an exception.
                Assert.Null(Take(results)[0]);
            }
            // The failure is logged at Error under the "Default" logger.
            Assert.Contains(logs, l => l.StartsWith("Error|Default|Exception while ConnectCallback.|"));
            // The ping that runs beside the connect reports its outcome even though the socket is gone.
            var until = DateTime.Now.AddSeconds(5);
            // The ping entry is written from another thread at an unknown time, so the loop polls
            // a ToList snapshot for up to five seconds.
            while (!logs.ToList().Any(l => l.Contains("|Skills|Ping to 127.0.0.1 ")) && DateTime.Now < until)
                Thread.Sleep(20);
            Assert.Contains(logs.ToList(), l => l.Contains("|Skills|Ping to 127.0.0.1 "));
        }

        [Fact]
        public void TimedOutConnectAndDisconnectAreEndedOnceAndReported()
        {
            var endPoint = FreeEndPoint();
            var results = new BlockingCollection<string>();
            using (new TcpServerSocket(new List<ListenerPortHandler> { new ListenerPortHandler { ipEndPoint = endPoint, newSocketAcceptedHandler = s => { } } }))
            using (var connector = new TcpConnectorClientSocket(endPoint, new EndIOCallbacks
            {
                endConnect = ar => results.Add(ar == null ? "connect failed" : "connected"),
                endDisconnect = ar => results.Add(ar == null ? "disconnect failed" : "disconnected"),
            }))
            {
                // With a zero timeout the call may return before the connect completes. Its result
                // is ignored, and the callback must still report success.
                connector.ConnectSync(0);
                Assert.Equal("connected", Take(results));
                // The same holds for the disconnect: the zero-timeout call is ignored and only the
                // callback is checked.
                connector.DisconnectSync(0);
                Assert.Equal("disconnected", Take(results));
            }
        }

        [Fact]
        public void SecondServerOnABoundEndPointThrowsAndReleasesTheEndPointsItBound()
        {
            var handlers = new List<ListenerPortHandler> { new ListenerPortHandler { ipEndPoint = FreeEndPoint(), newSocketAcceptedHandler = s => s.Close() } };
            using (new TcpServerSocket(handlers))
            {
                // Reusing the endpoint that the outer server holds must throw.
                Assert.ThrowsAny<SocketException>(() => new TcpServerSocket(handlers));
                var free = new ListenerPortHandler { ipEndPoint = FreeEndPoint(), newSocketAcceptedHandler = s => s.Close() };
                // Here the free endpoint is bound first and the taken one second, so the
                // constructor throws on the second.
                Assert.ThrowsAny<SocketException>(() => new TcpServerSocket(new List<ListenerPortHandler> { free, handlers[0] }));
                // Binding the free endpoint again can only succeed if the failed constructor
                // released the endpoint it had already bound.
                using (new TcpServerSocket(new List<ListenerPortHandler> { free })) { }
            }
        }

        [Fact]
        public void ServerKeepsAcceptingAfterAHandlerThrows()
        {
            var endPoint = FreeEndPoint();
            var accepted = new BlockingCollection<Socket>();
            using (new TcpServerSocket(new List<ListenerPortHandler> { new ListenerPortHandler { ipEndPoint = endPoint, newSocketAcceptedHandler = s =>
                {
                    // The first accepted socket is queued and then makes the handler throw.
                    accepted.Add(s);
                    if (accepted.Count == 1)
                        throw new InvalidOperationException("handler failed");
                } } }))
            using (var first = new TcpClient())
            using (var second = new TcpClient())
            {
                first.Connect(endPoint);
                Take(accepted).Close();
                // The second connection is still accepted and handed over, which shows the
                // listener survived the exception.
                second.Connect(endPoint);
                Take(accepted).Close();
            }
        }
    }
}
