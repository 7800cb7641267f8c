/*
 * Reply to the historyPlay order. ReceiveHistoryPlay deserializes historyPlays and raises only its
 * historyPlay list of issue numbers and results.
 */
namespace Socket.DataPackRecive
{
    using System.Collections.Generic;

    public class historyPlays
    {
        public string lid { get; set; }
        public List<historyPlay> historyPlay { get; set; }
    }
    public class historyPlay
    {
        /// <summary>
        /// 期号
        /// </summary>
        public string num { get; set; }

        /// <summary>
        /// 彩果
        /// </summary>
        public string number { get; set; }
    }
}
