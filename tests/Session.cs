namespace Socket.Tests
{
    using Socket.MsgHandler;
    using Socket.SocketBase;
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// The stand-in on a free loopback port and a SollaLioMsgHandler connected to it, with a message box that keeps what it shows
    /// </summary>
    public sealed class Session : IMsgBox, IDisposable
    {
        public readonly PlanServer.PlanServer Server = new PlanServer.PlanServer(0, Path.Combine(AppContext.BaseDirectory, "data.json"));
        public readonly SollaLioMsgHandler Handler;
        public readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();

        public Session(string softId = "201")
        {
            Server.Start();
            Handler = Connect(softId);
        }

        public SollaLioMsgHandler Connect(string softId = "201") => new SollaLioMsgHandler("127.0.0.1", Server.Port, softId, this);

        public void Show(string text) => Shown.Enqueue(text);

        public void Show(string title, string data, string text) => Shown.Enqueue(title + " " + data);

        public void Dispose() => Server.Stop();

        /// <summary>
        /// Subscribes to an event, starts the call and waits for the event
        /// </summary>
        public static T Await<T>(Action<Action<T>> subscribe, Action call)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe(value => done.TrySetResult(value));
            call();
            Assert.True(done.Task.Wait(5000), "the event did not come");
            return done.Task.Result;
        }

        public static void Await(Action<Action> subscribe, Action call) => Await<bool>(h => subscribe(() => h(true)), call);

        public static void Until(Func<bool> condition, int seconds = 5)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "the condition did not come true");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A round trip to the service: what was sent before it has been answered when it returns
        /// </summary>
        public void RoundTrip(SollaLioMsgHandler handler = null)
        {
            handler ??= Handler;
            Await<DataPackRecive.CustomerServiceQQ>(h => handler.EventCustomerServiceQQLoadComPlention += h, handler.GetCustomerServiceQQ);
        }

        public int Sent(string order) => Server.Log.Count(line => line.EndsWith(" " + order));

        /// <summary>
        /// Registers a new user through the handler and logs in
        /// </summary>
        public string Login(string user = "alice", string pass = "secret1", SollaLioMsgHandler handler = null)
        {
            handler ??= Handler;
            Await<bool>(h => handler.eventRegister += h, () => handler.register(user, pass, pass, "12345", ""));
            Assert.True(Await<bool>(h => handler.eventLogin += h, () => handler.Login(user, pass)));
            return user;
        }
    }
}
