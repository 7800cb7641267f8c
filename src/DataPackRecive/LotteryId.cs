namespace Socket.DataPackRecive
{
    /// <summary>
    /// One entry of the getLotteryId reply, kept in SollaLioMsgHandler.LotteryAndId.
    /// </summary>
    public class LotteryId
    {
        /// <summary>
        /// 彩种id
        /// </summary>
        public string Lottery_id { get; set; }
        /// <summary>
        /// 彩种名字
        /// </summary>
        public string Lottery_name { get; set; }
    }
}
