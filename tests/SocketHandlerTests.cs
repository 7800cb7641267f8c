/*
 * Tests SocketHandler against a raw TCP listener on an OS-chosen loopback port, with the test
 * class itself as the IMsgHandler so each decoded message lands in a blocking queue. Each test
 * builds a handler, which connects in its constructor, then accepts the peer end from the listener
 * and writes or reads raw bytes on it.
 */
namespace Socket.Tests
{
    using Socket.SocketBase;
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// SocketHandler against a bare loopback listener, as ServerApi uses it
    /// </summary>
    public class SocketHandlerTests : IMsgHandler, IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<(string title, string data)> _received = new BlockingCollection<(string, string)>();

        public SocketHandlerTests() => _listener.Start();

        public void Dispose() => _listener.Stop();

        /// <summary>
        /// The handler passes data first and title second; they are queued as (title, data) to
        /// match the assertions.
        /// </summary>
        void IMsgHandler.ReceiveAnalyticDataToView(string data, string title) => _received.Add((title, data));

        /// <summary>
        /// Port 0 lets the OS pick a free port, so the real one is read back after Start.
        /// </summary>
        private int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private (string, string) Next()
        {
            Assert.True(_received.TryTake(out var message, 5000), "no message came");
            return message;
        }

        [Fact]
        public void CutsMessagesWhereverTheReadsFall()
        {
            var handler = new SocketHandler("127.0.0.1", Port, this, null, "&sup;");
            using var peer = _listener.AcceptTcpClient();
            var stream = peer.GetStream();
            // Splitting at byte 11 cuts inside the three-byte UTF-8 encoding of the first Chinese
            // character, so decoding must wait for the whole message.
            byte[] rest = Encoding.UTF8.GetBytes("ree {\"a\":\"中文\"}&sup;");
            foreach (var part in new[] { Encoding.UTF8.GetBytes("one 1&sup;two&sup;th"), rest[..11], rest[11..] })
            {
                stream.Write(part);
                Thread.Sleep(100);
            }

            Assert.Equal(("one", "1"), Next());
            // A message with no space yields an empty data part.
            Assert.Equal(("two", ""), Next());
            Assert.Equal(("three", "{\"a\":\"中文\"}"), Next());

            handler.Send("order {\"b\":\"中\"}");
            var reply = new byte[64];
            int read = stream.Read(reply);
            // Send appends the delimiter to the outgoing text.
            Assert.Equal("order {\"b\":\"中\"}&sup;", Encoding.UTF8.GetString(reply, 0, read));
            handler.ThreadDispose();
        }

        [Fact]
        public void OnlyTheServiceClosingRaisesQuitLogin()
        {
            var quits = 0;
            var closedByService = new SocketHandler("127.0.0.1", Port, this, null, "&sup;");
            closedByService.eventQuitLogin += () => Interlocked.Increment(ref quits);
            // Closing the accepted end acts as the service closing the connection.
            _listener.AcceptTcpClient().Close();

            var disposed = new SocketHandler("127.0.0.1", Port, this, null, "&sup;");
            disposed.eventQuitLogin += () => Interlocked.Increment(ref quits);
            using var peer = _listener.AcceptTcpClient();
            // Disposing twice and then sending must raise no quit event, so only the first handler
            // counts.
            disposed.ThreadDispose();
            disposed.ThreadDispose();
            disposed.Send("heartbeat");

            Thread.Sleep(500);
            Assert.Equal(1, quits);
            Assert.Equal(0, peer.GetStream().Read(new byte[16]));
        }

        [Fact]
        public void NothingListeningThrowsSockQuitException()
        {
            int port = Port;
            // With the listener stopped, nothing answers on the port and construction fails.
            _listener.Stop();
            Assert.Throws<SockQuitException>(() => new SocketHandler("127.0.0.1", port, this, null, "&sup;"));
        }
    }
}
