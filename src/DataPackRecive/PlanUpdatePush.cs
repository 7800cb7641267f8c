namespace Socket.DataPackRecive
{
    /// <summary>
    /// The planUpDate push. It triggers a refresh only when lid equals the handler's current
    /// lotteryId.
    /// </summary>
    class PlanUpdatePush
    {
        /// <summary>
        /// 彩种id
        /// </summary>
        public string lid { get; set; }
        /// <summary>
        /// 期号
        /// </summary>
        public string plandate { get; set; }
    }
}
