// The short example: logs in to the service (or to its stand-in, stubs/PlanServer) and prints what each event brings.
// dotnet run --project examples/Client -- HOST PORT SOFTID USER PASSWORD [--register QQ]
namespace Client
{
    using Newtonsoft.Json;
    using Socket.DataPackRecive;
    using Socket.MsgHandler;
    using Socket.SocketBase;
    using System;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// 消息框：写到控制台，服务器拒绝时结束程序
    /// </summary>
    class ConsoleMsgBox : IMsgBox
    {
        public void Show(string text) => Console.WriteLine(text);

        public void Show(string title, string data, string text)
        {
            Console.WriteLine($"{title} {data} {text}");
            Environment.Exit(1);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            // Accepts exactly five arguments, or seven when the sixth is --register; any other
            // count prints the usage and exits with code 2.
            if (args.Length != 5 && !(args.Length == 7 && args[5] == "--register"))
            {
                Console.WriteLine("usage: Client HOST PORT SOFTID USER PASSWORD [--register QQ]");
                Environment.Exit(2);
            }
            var handler = new SollaLioMsgHandler(args[0], int.Parse(args[1]), args[2], new ConsoleMsgBox());
            // Counts answered events: every handler below goes through Print, which releases it
            // once, and Step waits on it once per expected event.
            var answers = new SemaphoreSlim(0);
            void Print(string what, object value)
            {
                Console.WriteLine(what + ": " + JsonConvert.SerializeObject(value));
                answers.Release();
            }
            // Runs one request, then waits up to 5 s for each of the given number of events,
            // ending the program with code 1 when one does not come.
            void Step(int events, Action call)
            {
                call();
                for (int i = 0; i < events; i++)
                    if (!answers.Wait(5000)) { Console.WriteLine("no answer from the service"); Environment.Exit(1); }
            }

            PlannerAndPlan planners = null;
            handler.eventRegister += ok => Print("register", ok);
            handler.eventLogin += ok => Print("login", new { ok, handler.UserName, handler.UserExpiry, handler.StrReTime });
            handler.EventLotteryIdLoadComPletion += ids => Print("lottery ids", ids);
            // Both planner events are hooked because the softid decides which one the handler
            // raises; only this one fills planners directly.
            handler.EventPlannerLoadComPletion += plans => Print("planners", planners = plans);
            handler.EventPlannerLoadComPletion201 += lotteries => Print("planners", lotteries);
            handler.EventNewLotteryLoadComPletion += draw => Print("newest draw", draw);
            handler.EventHistoryPlanLoadCompletion += history => Print("history", history);
            handler.EventPlanResultLoadComPletion += (results, qun) => Print("plan results", results);

            if (args.Length == 7)
                Step(1, () => handler.register(args[3], args[4], args[4], args[6], ""));
            Step(1, () => handler.Login(args[3], args[4]));
            Step(1, handler.GetLotteryId);
            // Takes the first lottery from the list that GetLotteryId filled; an empty list would
            // throw here.
            handler.lotteryId = handler.LotteryAndId[0].Lottery_id;
            Step(1, handler.GetPlanner);
            // When the per-lottery event fired instead, planners is still null and is taken from
            // the stored entry for the chosen lottery.
            planners ??= handler.LotteryAndPlannerDatas.First(l => l.lotteryId == handler.lotteryId).lotteryData;
            // Two events are awaited because this call yields both the newest draw and the
            // history.
            Step(2, () => handler.GetHisToryPlanAndNewPlan("10", planners.planer[0]));
            Step(1, () => handler.GetOnePlanResult("10", planners.planer[0], planners.planname[0].title));
            Thread.Sleep(1100);
            Console.WriteLine("next draw in " + handler.NextPlanLeftTime);
            handler.quitLogin();
        }
    }
}
