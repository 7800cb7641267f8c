namespace Socket.DataPackRecive
{
    /// <summary>
    /// Shape of one group entry. The two integer fields carry the 0 or 1 flags described on each
    /// member, so other values have no meaning given here.
    /// </summary>
    public class FoundQunList
    {
        /// <summary>
        /// 群号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 群名
        /// </summary>
        public string bigtitle { get; set; }

        /// <summary>
        /// 群类型
        /// </summary>
        public string smalltitle { get; set; }

        /// <summary>
        /// 类型
        /// 普通为0
        /// </summary>
        public int bigtitleInt { get; set; }

        /// <summary>
        /// 会员群为1
        /// 否则群为0
        /// </summary>
        public int smalltitleInt { get; set; }
    }
}
