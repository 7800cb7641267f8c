/*
 * Thrown by SocketHandler's constructor when the TCP connect fails, wrapping the SocketException.
 */
namespace Socket.SocketBase
{
    using System;

    /// <summary>
    /// 无法连接服务器
    /// </summary>
    public class SockQuitException : Exception
    {
        public SockQuitException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
