/*
 * Keeps one TCP connection to the service. The constructor connects and starts a background thread
 * that reads, splits the UTF-8 stream on the separator and hands each message to the IMsgHandler.
 * Send may be called from any thread under a lock. The receive thread ends when the stream ends or
 * fails, and only when ThreadDispose was not called first does it close the client and raise
 * eventQuitLogin.
 */
namespace Socket.SocketBase
{
    using System;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// 与服务器的TCP连接：消息为 "指令" 或 "指令 json"，以分隔符结尾，UTF-8编码
    /// </summary>
    public class SocketHandler
    {
        /// <summary>
        /// 服务器断开连接时调用
        /// </summary>
        public event Action eventQuitLogin;

        protected IMsgBox _msgBox;
        private readonly IMsgHandler _msgHandler;
        private readonly string _splitStr;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        /// <summary>
        /// Serialises writes so the bytes of messages sent from two threads cannot interleave on
        /// the stream.
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// Set by ThreadDispose before closing, so the receive thread can tell its own shutdown
        /// from the server's and raise nothing.
        /// </summary>
        private volatile bool _disposed;

        public SocketHandler(string uri, int prot, IMsgHandler msgHandler, IMsgBox msgBox, string splitStr)
        {
            _msgHandler = msgHandler;
            _msgBox = msgBox;
            _splitStr = splitStr;
            _client = new TcpClient();
            try
            {
                _client.Connect(uri, prot);
            }
            catch (SocketException e)
            {
                // The TcpClient is closed before the SocketException is wrapped, so a failed
                // connect leaves no open client.
                _client.Close();
                throw new SockQuitException("无法连接服务器 " + uri + ":" + prot, e);
            }
            _stream = _client.GetStream();
            var thread = new Thread(Receive);
            thread.IsBackground = true;
            thread.Name = "接收线程";
            thread.Start();
        }

        /// <summary>
        /// 发送一条消息，连接已关闭时不发送
        /// </summary>
        public void Send(string msg)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(msg + _splitStr);
            lock (_sendLock)
            {
                try
                {
                    _stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// 关闭连接并结束接收线程，不调用eventQuitLogin
        /// </summary>
        public void ThreadDispose()
        {
            _disposed = true;
            _client.Close();
        }

        private void Receive()
        {
            var decoder = Encoding.UTF8.GetDecoder();
            var buffer = new byte[4096];
            // Sized for the worst case of one 4096-byte read; the decoder keeps a multi-byte
            // character cut at a read boundary and completes it on the next call.
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var text = new StringBuilder();
            try
            {
                int read;
                while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    text.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                    string all = text.ToString();
                    int start = 0, end;
                    // Searches the whole accumulated text, so a separator split across two reads
                    // is still found; e.g. with separator "#" and text "a#b" it dispatches "a" and
                    // keeps "b" for the next read.
                    while ((end = all.IndexOf(_splitStr, start, StringComparison.Ordinal)) >= 0)
                    {
                        Dispatch(all.Substring(start, end - start));
                        start = end + _splitStr.Length;
                    }
                    text.Remove(0, start);
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
            }
            // A read of 0 bytes or an IO error ends the loop; after ThreadDispose nothing more
            // happens here.
            if (!_disposed)
            {
                _client.Close();
                eventQuitLogin?.Invoke();
            }
        }

        private void Dispatch(string msg)
        {
            // The first space separates title from data: "login {...}" gives title login and data
            // {...}, and a message without a space is a title with empty data; note the handler
            // takes data first, title second.
            int space = msg.IndexOf(' ');
            if (space < 0)
                _msgHandler.ReceiveAnalyticDataToView("", msg);
            else
                _msgHandler.ReceiveAnalyticDataToView(msg.Substring(space + 1), msg.Substring(0, space));
        }
    }
}
