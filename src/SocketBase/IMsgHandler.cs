/*
 * SocketHandler passes each received message here, data first and its order title second.
 */
namespace Socket.SocketBase
{
    /// <summary>
    /// 处理服务器发来的消息
    /// </summary>
    public interface IMsgHandler
    {
        void ReceiveAnalyticDataToView(string data, string title);
    }
}
