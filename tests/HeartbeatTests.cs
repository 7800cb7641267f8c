namespace Socket.Tests
{
    using System;
    using System.Linq;
    using System.Threading;
    using Xunit;
    using static Session;

    /// <summary>
    /// The heartbeat period is 9 s: these wait for it, each class beside the others
    /// </summary>
    public sealed class HeartbeatTests : IDisposable
    {
        private readonly Session _session = new Session();

        public void Dispose() => _session.Dispose();

        [Fact]
        public void UnansweredHeartbeatConnectsLogsInAgainAndFetchesTheNewestDraw()
        {
            // With heartbeats unanswered, the first connection is expected to be dropped and
            // replaced, and connection 2 is expected to log in and ask for lottery 1's newest
            // draw.
            _session.Server.AnswerHeartbeats = false;
            _session.Login();
            _session.Handler.lotteryId = "1";
            // Log lines read "id order"; only lines after "2 login" count, so a newPlay from the
            // first connection cannot satisfy the wait.
            Until(() => _session.Server.Log.SkipWhile(line => line != "2 login").Contains("2 newPlay"), 15);
            // The first connection must have sent a heartbeat and then closed, with no refusal
            // shown along the way.
            Assert.Equal(new[] { "1 heartbeat", "1 closed" }, _session.Server.Log.Where(line => line.StartsWith("1 h") || line.StartsWith("1 c")));
            Assert.DoesNotContain(_session.Shown, text => text.StartsWith("error"));
        }
    }

    public sealed class QuitLoginTests : IDisposable
    {
        private readonly Session _session = new Session();

        public void Dispose() => _session.Dispose();

        [Fact]
        public void QuitLoginEndsTheSessionClosesTheConnectionAndSendsNothingMore()
        {
            _session.Server.AnswerHeartbeats = false;
            _session.Login();
            // quitLogin must raise evnetUserDueHandle and close connection 1; after 10.5 s, longer
            // than one heartbeat period, an unchanged log shows that no heartbeat or new
            // connection followed.
            Await(h => _session.Handler.evnetUserDueHandle += h, _session.Handler.quitLogin);
            Until(() => _session.Server.Log.Contains("1 closed"));
            int seen = _session.Server.Log.Count;
            Thread.Sleep(10500);
            Assert.Equal(seen, _session.Server.Log.Count);
        }
    }
}
