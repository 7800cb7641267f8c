/*
 * Holds only the version the service reports, as a double.
 */
namespace Socket.DataPackRecive
{
    public class VersionNew
    {
        /// <summary>
        /// 服务器上的版本号
        /// </summary>
        public double ver { get; set; }
    }
}
