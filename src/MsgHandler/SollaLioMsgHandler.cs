/*
 * Adds lottery-plan features on top of the account handling in UserBaseMsgHandler. Public request
 * methods call ServerApi through the inherited _server, and ReceiveAnalyticDataToView routes
 * replies by order word to private parsers. Those parsers deserialize the reply, cache some
 * results and raise events for the view, while unknown titles pass to the base. State shared
 * between calls is the current lotteryId, the last Phasecount and Planner, and the PlanName
 * selection, which later planUpDate pushes reuse. A one-second timer turns the next draw time from
 * the newPlay reply into NextPlanLeftTime, using the base's clock offset.
 */
namespace Socket.MsgHandler
{
    using Socket.DataPackRecive;
    using Socket.SocketBase;
    using Socket.Tools;
    using System;
    using System.Collections.Generic;
    using System.Timers;

    public class SollaLioMsgHandler : UserBaseMsgHandler
    {
        public string UserName => _UserName;

        /// <summary>
        /// Runs on a rechargeCode reply before membertime is re-requested, so UserExpiry still
        /// reflects the old expiry; an account that was expired gets its draw and history data
        /// fetched again.
        /// </summary>
        protected override void OverdueUserRecharge()
        {
            if (UserExpiry)
            {
                _server.newPlay(lotteryId);
                _server.historyPlay(lotteryId);
            }
        }
        /// <summary>
        /// 名称与编号
        /// </summary>
        public List<LotteryId> LotteryAndId { get; private set; }

        /// <summary>
        /// 名称与编号
        /// </summary>
        public List<lotteryAndPlannerData> LotteryAndPlannerDatas { get; private set; }

        /// <summary>
        /// 当前客户端的版本号
        /// </summary>
        public double Version = 2.17;
        /// <summary>
        /// 方案名称列表
        /// </summary>
        public List<string> PlanName { get; private set; } = new List<string>();
        /// <summary>
        /// Raised only when the server reports a version number greater than Version.
        /// </summary>
        public event Action<VersionNew> EventVersionUpdata;

        /// <summary>
        /// getPlanner 计划者被下载完成后调用
        /// </summary>
        public event Action<PlannerAndPlan> EventPlannerLoadComPletion;
        /// <summary>
        /// newGetPlanner 被下载完成后调用
        /// </summary>
        public event Action<List<lotteryAndPlannerData>> EventPlannerLoadComPletion201;
        /// <summary>
        /// GetLotterId 被下载完成后调用
        /// </summary>
        public event Action<List<LotteryId>> EventLotteryIdLoadComPletion;

        /// <summary>
        /// 历史计划信息下载完成调用
        /// </summary>
        public event Action<List<historyPlay>> EventHistoryPlanLoadCompletion;

        /// <summary>
        /// 开奖信息下载完成调用
        /// </summary>
        public event Action<nextPlan> EventNewLotteryLoadComPletion;

        /// <summary>
        /// 计划结果被下载完成后调用
        /// </summary>
        public event Action<List<PlanResult>, List<string>> EventPlanResultLoadComPletion;

        /// <summary>
        /// Carries every result from a getPlanResult reply, while EventPlanResultLoadComPletion
        /// serves getPlanResult2 and always receives null as its second argument.
        /// </summary>
        public event Action<List<PlanResult>> EventAllPlanResultLoadComPletion;

        /// <summary>
        /// 软件广告下载完成后调用
        /// </summary>
        public event Action<List<Softad>> EventSoftAdLoadComPlention;
        /// <summary>
        /// 下载客服Q被完成后调用
        /// </summary>
        public event Action<CustomerServiceQQ> EventCustomerServiceQQLoadComPlention;

        /// <summary>
        /// Lottery id sent with the newPlay, historyPlay and plan-result requests and matched
        /// against planUpDate pushes; callers set it before making those requests.
        /// </summary>
        public string lotteryId;
        /// <summary>
        /// Last phase count and planner given to GetPlanResult or GetOnePlanResult, replayed when a
        /// matching planUpDate push arrives.
        /// </summary>
        public string Phasecount;
        public string Planner;
        /// <summary>
        /// Copy of the soft id that GetPlanner checks to choose between the two planner orders.
        /// </summary>
        public string softID;

        /// <summary>
        /// A System.Timers.Timer, so Timer_Elapsed runs on a thread-pool thread, not on the
        /// caller's thread.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Recomputed every second from _nextPlan and stays zero until the timer first fires.
        /// </summary>
        private TimeSpan _nextPlanLeftTime;
        private DateTime _nextPlan;


        public string NextPlanLeftTime => TimeTools.LotteryTime(_nextPlanLeftTime);

        public SollaLioMsgHandler(string uri, int prot, string softId, IMsgBox msgBox, string splitStr = "&sup;") : base(uri, prot, softId, msgBox, splitStr)
        {
            softID = softId;
        }
        /// <summary>
        /// Handles the plan-related titles. getPlanResult and getPlanResult2 are deserialized here
        /// before dispatch, and every other title falls through to the base switch for account
        /// replies.
        /// </summary>
        public override void ReceiveAnalyticDataToView(string data, string title)
        {
            switch (title)
            {
                case "version":
                    ReceiveVersion(data);
                    break;
                case "getPlanner":
                    ReceiveGetPlanner(data);
                    break;
                case "newGetPlanner":
                    ReceiveNewGetPlanner(data);
                    break;
                case "newPlay":
                    ReceiveNewPlay(data);
                    break;
                case "softad":
                    ReceiveSoftad(data);
                    break;
                case "customerServiceQQ":
                    ReceiveGetCustomerServiceQQ(data);
                    break;
                case "getLotteryId":
                    ReceiveGetLotteryId(data);
                    break;
                case "getPlanResult":
                    ReceiveGetPlanResult(Json<PlanResultData>(data));
                    break;
                case "getPlanResult2":
                    ReceiveGetOnePlanResult(Json<PlanResultData>(data));
                    break;
                case "historyPlay":
                    ReceiveHistoryPlay(data);
                    break;
                case "planUpDate":
                    ReceivePlanUpdatePush(data);
                    break;
                default:
                    base.ReceiveAnalyticDataToView(data, title);
                    break;
            }
        }
        public void VersionUpdata()
        {
            _server.version();
        }
        public void GetLotteryId()
        {
            _server.GetLotteryId();
        }
        /// <summary>
        /// Requests the current draw and the history for lotteryId, then replaces any running
        /// countdown timer. Disposing the old timer first stops two timers from updating the same
        /// field.
        /// </summary>
        public void GetHisToryPlanAndNewPlan(string phasecount, string planner)
        {
            _server.newPlay(lotteryId);
            _server.historyPlay(lotteryId);

            timer?.Dispose();
            timer = new Timer();
            timer.Elapsed += Timer_Elapsed;
            timer.Interval = 1000d;
            timer.Start();
        }

        public void GetSoftAd()
        {
            _server.softad();
        }
        public void GetCustomerServiceQQ()
        {
            _server.GetCustomerServiceQQ();
        }
        public void NewPlay(bool v)
        {
            _server.newPlay(lotteryId);
        }
        public void GetPlanner()
        {
            // These three soft ids use the older getPlanner order, answered with a single
            // PlannerAndPlan. Any other id uses newGetPlanner, answered with a per-lottery list.
            if (softID == "104" || softID == "105" || softID == "106")
            {
                _server.getPlanner();
            }
            else
            {
                _server.getPlanners();
            }
        }
        public void GetPlanResult(string phasecount, string planer)
        {
            Phasecount = phasecount;
            Planner = planer;

            // Phasecount and Planner are saved even when nothing is selected, so a later push can
            // use them. With an empty selection no request goes out.
            if (PlanName.Count == 0) return;
            // The selection is sent as a JSON string; names A and B become ["A","B"], which
            // ServerApi then embeds inside its own JSON.
            string planname = Newtonsoft.Json.JsonConvert.SerializeObject(PlanName);
            _server.getPlanResult(phasecount, planer, planname, lotteryId);
        }

        public void GetOnePlanResult(string phasecount, string planer, string planname)
        {
            Phasecount = phasecount;
            Planner = planer;
            // List.Add keeps duplicates, so selecting the same plan twice puts it into PlanName
            // twice, and the next full refresh lists it twice.
            PlanName.Add(planname);
            // Only the new plan is requested here, through getPlanResult2, while PlanName keeps
            // the whole selection for later full refreshes.
            List<string> planns = new List<string>() { planname };
            string planDatas = Newtonsoft.Json.JsonConvert.SerializeObject(planns);
            _server.getOnePlanResult(phasecount, planer, planDatas, lotteryId);
        }

        public void RemoveCheckPlan(string name)
        {
            // Removes only the first matching entry, so one copy of a duplicated name stays.
            PlanName.Remove(name);
        }

        public void RemoveCheckPlanAll()
        {
            PlanName.Clear();
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void quitLogin()
        {
            ExitLogin();
            // ExitLogin runs first so that Head sees threadExit and does not treat the closed
            // socket as a lost connection and reconnect.
            _server.ThreadDispose();
        }

        private void ReceiveVersion(string data)
        {
            VersionNew version = Json<VersionNew>(data);
            // Versions compare as doubles, so 2.2 counts as newer than 2.17, while an equal 2.17
            // does not raise the event.
            if (version.ver > Version)
            {
                EventVersionUpdata?.Invoke(version);
            }
        }

        private void ReceiveGetPlanner(string data)
        {
            PlannerAndPlan plannerAndPlandata = Json<PlannerAndPlan>(data);
            EventPlannerLoadComPletion?.Invoke(plannerAndPlandata);
        }
        private void ReceiveNewGetPlanner(string data)
        {
            var plannerAndPlandatas = Json<List<lotteryAndPlannerData>>(data);
            // Cached so views can read the last list after the event.
            LotteryAndPlannerDatas = plannerAndPlandatas;
            EventPlannerLoadComPletion201?.Invoke(plannerAndPlandatas);
        }

        public void HistoryPlay()
        {
            _server.historyPlay(lotteryId);
        }
        private void ReceiveNewPlay(string data)
        {
            nextPlan newlotterydata = Json<nextPlan>(data);
            // Stored for Timer_Elapsed, which counts down to it.
            _nextPlan = newlotterydata.next_time;
            EventNewLotteryLoadComPletion?.Invoke(newlotterydata);
        }

        private void ReceiveSoftad(string data)
        {
            var softads = Json<List<Softad>>(data);
            EventSoftAdLoadComPlention?.Invoke(softads);
        }
        private void ReceiveGetCustomerServiceQQ(string data)
        {
            var cs = Json<CustomerServiceQQ>(data);
            EventCustomerServiceQQLoadComPlention?.Invoke(cs);
        }
        private void ReceiveGetLotteryId(string data)
        {
            var lotteryIds = Json<List<LotteryId>>(data);
            // Cached in LotteryAndId before the event fires.
            LotteryAndId = lotteryIds;
            EventLotteryIdLoadComPletion?.Invoke(lotteryIds);
        }

        /// <summary>
        /// 方案结果信息响应
        /// </summary>
        /// <param name="data"></param>
        protected void ReceiveGetPlanResult(PlanResultData data)
        {
            // If the reply has no planDatas, subscribers receive null.
            EventAllPlanResultLoadComPletion?.Invoke(data.planDatas);
        }
        /// <summary>
        /// 方案结果信息响应
        /// </summary>
        /// <param name="data"></param>
        private void ReceiveGetOnePlanResult(PlanResultData data)
        {
            EventPlanResultLoadComPletion?.Invoke(data.planDatas, null);
        }
        private void ReceiveHistoryPlay(string data)
        {
            historyPlays dataPacks = Json<historyPlays>(data);//解析历史计划
            EventHistoryPlanLoadCompletion?.Invoke(dataPacks.historyPlay);
        }
        protected virtual void ReceivePlanUpdatePush(string data)
        {
            PlanUpdatePush planUpdatePush = Json<PlanUpdatePush>(data);
            // Pushes for other lotteries are ignored. A match refreshes the history and
            // re-requests all selected plan results with the stored Phasecount and Planner, and
            // GetPlanResult skips that request when nothing is selected.
            if (planUpdatePush.lid == this.lotteryId)
            {
                HistoryPlay();
                GetPlanResult(Phasecount, Planner);
            }
        }

        private void _server_eventQuitLogin()
        {
            evnetUserDueHandle?.Invoke();
        }
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Converts the local time to estimated server time by subtracting the offset, then
            // subtracts that from the next draw time. For example, a next draw at 12:05:00, a
            // local time of 12:00:00 and an offset of 10 s give 5 min 10 s; the value goes
            // negative once the draw has passed.
            _nextPlanLeftTime = _nextPlan - (DateTime.Now - _ServerTimeAndLocalTimeDifference);
        }

        protected override void ConnetNewPlay()
        {
            // Called by the base heartbeat loop after a reconnect, so the draw data is fetched
            // again on the new connection.
            _server.newPlay(lotteryId);
        }
    }
}
