/*
 * Formats a remaining TimeSpan as a countdown string.
 */
namespace Socket.Tools
{
    using System;

    public static class TimeTools
    {
        /// <summary>
        /// 距下期开奖的倒计时
        /// </summary>
        public static string LotteryTime(TimeSpan span)
        {
            return RemainingTimeShow(span);
        }

        /// <summary>
        /// 剩余时间，有天数时显示在前面，小于零时显示为零
        /// </summary>
        public static string RemainingTimeShow(TimeSpan span)
        {
            if (span < TimeSpan.Zero) span = TimeSpan.Zero;
            // e.g. 1 day 2 h 3 min 4 s gives "1天 02:03:04"; hh shows only the hours within the
            // day, so days go in front, and a negative span reads 00:00:00.
            string time = span.ToString(@"hh\:mm\:ss");
            return span.Days > 0 ? span.Days + "天 " + time : time;
        }
    }
}
