/*
 * Implemented by callers; the example prints both forms and exits on the three-argument one.
 */
namespace Socket.SocketBase
{
    /// <summary>
    /// 消息框，由使用本库的程序实现并传入
    /// </summary>
    public interface IMsgBox
    {
        void Show(string text);

        void Show(string title, string data, string text);
    }
}
