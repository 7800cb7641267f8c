namespace Socket.DataPackRecive
{
    using System.Collections.Generic;

    /// <summary>
    /// VIP方案计划数据类
    /// </summary>
    public class PlanResult
    {
        #region 计划结果
        /// <summary>
        /// 计划名称
        /// </summary>
        public string planname { get; set; }
        /// <summary>
        /// 0对错
        /// </summary>
        public string plan { get; set; }
        #endregion
    }

    /// <summary>
    /// Reply to both getPlanResult and getPlanResult2. The handlers forward only planDatas and drop
    /// lid, planer and phasecount.
    /// </summary>
    public class PlanResultData
    {
        /// <summary>
        /// 彩种ID
        /// </summary>
        public string lid { get; set; }
        /// <summary>
        /// 方案者
        /// </summary>
        public string planer { get; set; }
        /// <summary>
        /// 方案结果集合
        /// </summary>
        public List<PlanResult> planDatas { get; set; }

        /// <summary>
        /// 期号
        /// </summary>
        public string phasecount { get; set; }
    }

    /// <summary>
    /// Same fields as PlanResultData, plus num and number for the period and the draw result.
    /// </summary>
    public class PlanResultDataQun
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
        /// 彩种ID
        /// </summary>
        public string lid { get; set; }
        /// <summary>
        /// 方案者
        /// </summary>
        public string planer { get; set; }
        /// <summary>
        /// 方案结果集合
        /// </summary>
        public List<PlanResult> planDatas { get; set; }

        /// <summary>
        /// 期号
        /// </summary>
        public string phasecount { get; set; }
    }
}
