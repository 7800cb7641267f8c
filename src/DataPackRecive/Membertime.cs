namespace Socket.DataPackRecive
{
    using System;

    /// <summary>
    /// The membertime reply. over_time against now_time gives the expiry, and now_time sets the
    /// server clock offset.
    /// </summary>
    class Membertime
    {
        /// <summary>
        /// 到期时间
        /// </summary>
        public DateTime over_time { get; set; }
        /// <summary>
        /// 当前时间
        /// </summary>
        public DateTime now_time { get; set; }
        /// <summary>
        /// 剩余积分
        /// </summary>
        public int score { get; set; }
    }
}
