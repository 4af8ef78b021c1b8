/*
 * Runs the socket client against a loopback listener on a port the system picks. One test
 * connects, sends a request that the listener reads back, lets the listener answer, and then
 * closes the host side. The other test starts the client against a port whose listener has already
 * stopped. Each callback of the subclass adds a word, or the decoded bytes, to a queue. The tests
 * take from that queue in order, so they check the sequence of callbacks.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using WelraRex;
using Xunit;

namespace FAIS.Tests
{
    // The TCP client under SeControl's HmSock (which reports through MainWindow's worker, WPF): a test subclass records what
    // HmSock acts on. Every connection goes to a listener on 127.0.0.1.
    public class ABinarySocketTests
    {
        class Link : ABinarySocket
        {
            /// <summary>
            /// The queue is thread-safe, so callbacks can add to it from whichever thread raises
            /// them while the test takes from it.
            /// </summary>
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            protected override void OnConnected() => Events.Add("connected");
            protected override void OnConnectFailed(Exception ee) => Events.Add("failed");
            protected override void OnDisconnected(Exception ee) => Events.Add("disconnected");
            /// <summary>
            /// Only the first recv_len bytes of the buffer hold data, so the rest is cut off before
            /// decoding.
            /// </summary>
            protected override void OnReceived(byte[] received_data, int recv_len) => Events.Add(DecodeString(received_data.Take(recv_len).ToArray()));
            protected override void OnSendFailed(Exception ee) => Events.Add("send failed");

            /// <summary>
            /// Waits up to 5 s. Returning "nothing" makes a missing callback fail its assertion
            /// with a readable value instead of blocking.
            /// </summary>
            public string Next() => Events.TryTake(out string e, 5000) ? e : "nothing";
        }

        [Fact]
        public void ConnectsSendsReceivesReplyAndReportsDisconnect()
        {
            // With port 0 the system picks a free port, and LocalEndpoint then holds the port it
            // chose.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var link = new Link();
            link.Start(listener.LocalEndpoint, true);

            // Disposing the accepted socket at the end of this block closes the host side, which
            // the last assertion expects to see reported as a disconnect.
            using (Socket host = listener.AcceptSocket())
            {
                Assert.Equal("connected", link.Next());
                Assert.True(link.Connected);

                byte[] request = link.EncodeString("REQ,1");
                link.Send(request, request.Length);
                byte[] got = new byte[16];
                host.ReceiveTimeout = 5000;
                // Receive returns the byte count, so only those bytes are decoded. The timeout
                // keeps a lost send from hanging the test.
                Assert.Equal("REQ,1", link.DecodeString(got.Take(host.Receive(got)).ToArray()));

                host.Send(link.EncodeString("ACK,1"));
                Assert.Equal("ACK,1", link.Next());
            }
            listener.Stop();
            Assert.Equal("disconnected", link.Next());
        }

        [Fact]
        public void RefusedConnectionReportsFailure()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            EndPoint closed = listener.LocalEndpoint;
            // The endpoint is read before the listener stops, so the port was free a moment ago
            // and nothing listens on it now.
            listener.Stop();

            var link = new Link();
            link.Start(closed, true);
            Assert.Equal("failed", link.Next());
            Assert.False(link.Connected);
        }
    }
}
