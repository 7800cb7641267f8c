namespace Socket.DataPackRecive
{
    using System;

    /// <summary>
    /// The newPlay reply. next_time is server time; the countdown compares it with local time
    /// corrected by the clock offset.
    /// </summary>
    public class nextPlan
    {
        /// <summary>
        /// 期号
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 彩果
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 下期时间
        /// </summary>
        public DateTime next_time { get; set; }
        /// <summary>
        /// 本期时间
        /// </summary>
        public DateTime date_time { get; set; }

    }
}
