/*
 * One entry per lottery in the newGetPlanner reply, pairing the lottery id with its planners and
 * named plans. The getPlanner reply deserializes straight into PlannerAndPlan.
 */
namespace Socket.DataPackRecive
{
    using System.Collections.Generic;

    public class lotteryAndPlannerData
    {
        public string lotteryId { get; set; }
        public PlannerAndPlan lotteryData { get; set; }
    }



    public class PlannerAndPlan
    {
        public List<string> planer { get; set; }
        public List<Plan> planname { get; set; }
    }

    public class Plan
    {
        public string title { get; set; }
        public List<string> content { get; set; }
    }
}
