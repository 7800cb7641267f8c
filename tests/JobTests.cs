namespace Socket.Tests
{
    using Socket.DataPackRecive;
    using Socket.MsgHandler;
    using Socket.SocketBase;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Xunit;
    using static Session;

    /// <summary>
    /// The jobs of ../shared/JOBS.md, through SollaLioMsgHandler against the stand-in
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        private readonly Session _session = new Session();
        private SollaLioMsgHandler Handler => _session.Handler;

        public void Dispose() => _session.Dispose();

        [Fact]
        public void ConnectsOrThrowsSockQuitExceptionWhereNothingListens()
        {
            _session.RoundTrip(_session.Connect());
            int port = _session.Server.Port;
            _session.Server.Stop();
            Assert.Throws<SockQuitException>(() => new SollaLioMsgHandler("127.0.0.1", port, "201", _session));
        }

        [Fact]
        public void LogsInAnUnpaidUserAndStartsHeartbeatAndRemainingTime()
        {
            _session.Login();
            Assert.Equal("alice", Handler.UserName);
            Assert.True(Handler.UserExpiry);
            Assert.True(Handler.UserExpiryFor1Hours);
            Assert.Equal("00:00:00", Handler.StrReTime);
            // Logging in is expected to start exactly one heartbeat and one membership query.
            Until(() => _session.Sent("heartbeat") == 1 && _session.Sent("membertime") == 1);
        }

        [Fact]
        public void WrongPasswordIsShownAsTheServiceRefusal()
        {
            _session.Login();
            var logins = 0;
            Handler.eventLogin += ok => logins++;
            Handler.Login("alice", "wrong11");
            Until(() => _session.Shown.Contains("error 用户名或密码错误"));
            Assert.Equal(0, logins);
        }

        [Fact]
        public void RegistersByNameOrShowsItsOwnChecksAndSendsNothing()
        {
            Assert.True(Await<bool>(h => Handler.eventRegister += h, () => Handler.register("alice", "secret1", "secret1", "12345", "")));
            Assert.Contains("注册成功！", _session.Shown);

            // Every local check fails here: a 3-letter name, a 5-character password unlike its
            // repeat, and a 4-digit QQ, so all four messages appear together.
            Handler.register("abc", "12345", "54321", "1234", "");
            Assert.Contains("用户名要求大于4位。密码应大于等于6位！密码与重复密码不相等！QQ号应大于5位！", _session.Shown);
            _session.RoundTrip();
            Assert.Equal(1, _session.Sent("reg"));
        }

        [Fact]
        public void RegistersByPhoneWithTheTextedCode()
        {
            Handler.sendVertifyCode("201", "13800000000");
            Until(() => _session.Server.SmsCode("13800000000") != null);
            string code = _session.Server.SmsCode("13800000000");
            Assert.True(Await<bool>(h => Handler.eventPhoneRegister += h, () => Handler.RegisterPhone("201", "13800000000", code, "secret1", "secret1")));
        }

        [Fact]
        public void ChangesPassword()
        {
            _session.Login();
            Assert.True(Await<bool>(h => Handler.eventChangePassWord += h, () => Handler.ChangePasswork("secret1", "secret2", "secret2")));
        }

        [Fact]
        public void RetrievesPasswordWithNameAndQQ()
        {
            Await<bool>(h => Handler.eventRegister += h, () => Handler.register("alice", "secret1", "secret1", "12345", ""));
            Assert.True(Await<bool>(h => Handler.eventRetrieveThePassword += h, () => Handler.retrieveThePassword("alice", "12345", "secret2", "secret2")));
        }

        [Fact]
        public void RechargesWithACodeAndFetchesTheExpiredUsersDrawsAgain()
        {
            _session.Login();
            Handler.lotteryId = "1";
            _session.Server.AddRechargeCode("CODE30", 30);
            nextPlan draw = null;
            Handler.EventNewLotteryLoadComPletion += plan => draw = plan;
            Await(h => Handler.eventRechargeSuccess += h, () => Handler.rechargeCode("CODE30"));
            Until(() => !Handler.UserExpiry);
            Until(() => draw != null);
            Assert.Equal(1, _session.Sent("historyPlay"));
        }

        [Fact]
        public void RechargeCodeTheServiceDoesNotKnowIsRefused()
        {
            _session.Login();
            var recharged = 0;
            Handler.eventRechargeSuccess += () => recharged++;
            Handler.rechargeCode("NOSUCHCODE");
            Until(() => _session.Shown.Contains("error 充值码无效"));
            Assert.Equal(0, recharged);
            Assert.True(Handler.UserExpiry);
        }

        [Fact]
        public void ExchangesScoreForDays()
        {
            string user = _session.Login();
            _session.Server.GiveScore(user, 3 * PlanServer.PlanServer.ScorePerDay);
            Await(h => Handler.eventScoreExDate += h, () => Handler.scoreExDate("3", "2", "1"));
            Until(() => !Handler.UserExpiry);
        }

        [Fact]
        public void RefreshesMembershipTime()
        {
            _session.Login();
            var other = _session.Connect();
            Assert.True(Await<bool>(h => other.eventLogin += h, () => other.Login("alice", "secret1")));
            _session.Server.AddRechargeCode("CODE1", 1);
            Await(h => other.eventRechargeSuccess += h, () => other.rechargeCode("CODE1"));
            Assert.True(Handler.UserExpiry);

            Handler.UserExpiration();
            Until(() => !Handler.UserExpiry);
            other.quitLogin();
        }

        [Fact]
        public void GetsTheStartUpAd()
        {
            Assert.NotNull(Await<StartAdvertising>(h => Handler.eventAdvertisement += h, Handler.Advertisement));
        }

        [Fact]
        public void GetsTheRechargeCodePurchaseList()
        {
            Assert.Single(Await<List<RechargeLinkList>>(h => Handler.eventBuyRechangeCode += h, Handler.buyRechangeCode));
        }

        [Fact]
        public void SessionEndedByTheService()
        {
            _session.Login();
            Await(h => Handler.evnetUserDueHandle += h, _session.Server.CloseConnections);
        }

        [Fact]
        public void ReportsOnlyANewerVersion()
        {
            Assert.Equal(2.18, Await<VersionNew>(h => Handler.EventVersionUpdata += h, Handler.VersionUpdata).ver);

            var updates = 0;
            Handler.EventVersionUpdata += version => updates++;
            Handler.Version = 2.18;
            Handler.VersionUpdata();
            _session.RoundTrip();
            Assert.Equal(0, updates);
        }

        [Fact]
        public void GetsLotteryIds()
        {
            var ids = Await<List<LotteryId>>(h => Handler.EventLotteryIdLoadComPletion += h, Handler.GetLotteryId);
            Assert.Equal(new[] { "1", "2" }, ids.Select(id => id.Lottery_id));
            // The event hands over the same list object the handler keeps in LotteryAndId.
            Assert.Same(ids, Handler.LotteryAndId);
        }

        [Fact]
        public void GetsPlannersAsTheSoftIdAsks()
        {
            var old = _session.Connect("104");
            var plans = Await<PlannerAndPlan>(h => old.EventPlannerLoadComPletion += h, old.GetPlanner);
            Assert.Equal("万位单", plans.planname[0].title);

            var lotteries = Await<List<lotteryAndPlannerData>>(h => Handler.EventPlannerLoadComPletion201 += h, Handler.GetPlanner);
            Assert.Equal(new[] { "1", "2" }, lotteries.Select(l => l.lotteryId));
            Assert.Same(lotteries, Handler.LotteryAndPlannerDatas);
        }

        [Fact]
        public void GetsNewestDrawHistoryAndCountdown()
        {
            Handler.lotteryId = "1";
            List<historyPlay> history = null;
            Handler.EventHistoryPlanLoadCompletion += plays => history = plays;
            var newest = Await<nextPlan>(h => Handler.EventNewLotteryLoadComPletion += h, () => Handler.GetHisToryPlanAndNewPlan("5", "老王"));
            Assert.Equal("005", newest.num);
            Until(() => history != null);
            Assert.Equal("005", history[0].num);
            Until(() => Handler.NextPlanLeftTime.StartsWith("00:19:"));
        }

        [Fact]
        public void GetsPlanResultsForTheChosenPlansOnly()
        {
            Handler.lotteryId = "1";
            var one = Await<List<PlanResult>>(h => Handler.EventPlanResultLoadComPletion += (results, qun) => h(results),
                () => Handler.GetOnePlanResult("5", "老王", "万位单"));
            Assert.Equal("万位单", one.Single().planname);
            // One character per draw of the last phasecount (here 5) draws.
            Assert.Equal(5, one[0].plan.Length);
            Await<List<PlanResult>>(h => Handler.EventPlanResultLoadComPletion += (results, qun) => h(results),
                () => Handler.GetOnePlanResult("5", "老王", "万位小"));

            // Both plans are now chosen; removing one leaves only 万位单 in the all-results event.
            Handler.RemoveCheckPlan("万位小");
            var all = Await<List<PlanResult>>(h => Handler.EventAllPlanResultLoadComPletion += h, () => Handler.GetPlanResult("5", "老王"));
            Assert.Equal(new[] { "万位单" }, all.Select(r => r.planname));

            Handler.RemoveCheckPlanAll();
            Handler.GetPlanResult("5", "老王");
            _session.RoundTrip();
            // A single getPlanResult in the whole test means the call with nothing chosen sends
            // none.
            Assert.Equal(1, _session.Sent("getPlanResult"));
        }

        [Fact]
        public void PlanUpdatePushFetchesAgainForTheChosenLotteryOnly()
        {
            Handler.lotteryId = "1";
            Await<List<PlanResult>>(h => Handler.EventPlanResultLoadComPletion += (results, qun) => h(results),
                () => Handler.GetOnePlanResult("5", "老王", "万位单"));
            // A push for lottery 2 while lottery 1 is chosen must not trigger a refetch.
            _session.Server.AddDraw("2", "103", "1,2,3,4,5,6,7,8,9,10");
            _session.RoundTrip();
            Assert.Equal(0, _session.Sent("historyPlay"));

            List<PlanResult> results = null;
            Handler.EventAllPlanResultLoadComPletion += all => results = all;
            // A push for lottery 1 must bring new history, with draw 006 first, and fresh results
            // for the chosen plans.
            var history = Await<List<historyPlay>>(h => Handler.EventHistoryPlanLoadCompletion += h, () => _session.Server.AddDraw("1", "006", "1,2,3,4,5"));
            Assert.Equal("006", history[0].num);
            Until(() => results != null);
        }

        [Fact]
        public void GetsSoftAds()
        {
            Assert.Single(Await<List<Softad>>(h => Handler.EventSoftAdLoadComPlention += h, Handler.GetSoftAd));
        }

        [Fact]
        public void GetsCustomerServiceQQ()
        {
            Assert.Equal("10001", Await<CustomerServiceQQ>(h => Handler.EventCustomerServiceQQLoadComPlention += h, Handler.GetCustomerServiceQQ).qq);
        }
    }
}
