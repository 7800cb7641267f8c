// Stand-in for the lottery-plan service, which can't be had here: answers the orders that the Socket library sends,
// over TCP on 127.0.0.1, with its state in memory and its lotteries, draws, plans and texts from data.json beside it.
// Wire format: UTF-8, "order" or "order json", each followed by "&sup;". A refusal comes back as "error <text>".
// Billing answers unpaid: a new account's membership ends the moment it registers; only a test's own call adds a
// recharge code (AddRechargeCode) or score (GiveScore). A day bought with score costs ScorePerDay.
// Plan results: for each of the lottery's last phasecount draws, oldest first, '1' when the draw's first number is
// in the plan's content, else '0'.
// Start: dotnet run --project stubs/PlanServer -- PORT; type "draw LID NUM NUMBER" to add a draw and push it.
namespace PlanServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Threading;

    public class PlanServer
    {
        public const int ScorePerDay = 10;
        private const string Split = "&sup;";
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        private class Account { public string Name, Pwd, QQ; public DateTime OverTime; public int Score; }
        private class Draw { public string num, number; public DateTime time; }
        private class Client { public int Id; public TcpClient Tcp; public Account User; }

        private readonly TcpListener _listener;
        private readonly JsonObject _data;
        private readonly Dictionary<string, List<Draw>> _draws = new();
        private readonly Dictionary<string, Account> _accounts = new();
        private readonly Dictionary<string, string> _smsCodes = new();
        private readonly Dictionary<string, int> _rechargeCodes = new();
        private readonly List<Client> _clients = new();
        private readonly List<string> _log = new();
        private readonly object _lock = new();
        private int _nextId;

        /// <summary>Whether heartbeats are answered; a test may turn them off while connections stay open.</summary>
        public volatile bool AnswerHeartbeats = true;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public PlanServer(int port, string dataFile)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            foreach (var lottery in Lotteries)
            {
                var draws = lottery["draws"].AsArray();
                var spacing = TimeSpan.FromMinutes((int)lottery["spacing_minutes"]);
                _draws[(string)lottery["Lottery_id"]] = draws.Select((d, i) => new Draw
                {
                    num = (string)d["num"], number = (string)d["number"],
                    time = DateTime.Now - spacing * (draws.Count - 1 - i)
                }).ToList();
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            var server = new PlanServer(int.Parse(args[0]), Path.Combine(AppContext.BaseDirectory, "data.json"));
            server.Start();
            Console.WriteLine($"plan service stand-in on 127.0.0.1:{server.Port}; type: draw LID NUM NUMBER");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "draw") server.AddDraw(words[1], words[2], words[3]);
                else if (words.Length > 0) Console.WriteLine("usage: draw LID NUM NUMBER");
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = new Client { Tcp = _listener.AcceptTcpClient(), Id = Interlocked.Increment(ref _nextId) };
                        lock (_lock) _clients.Add(client);
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            CloseConnections();
        }

        /// <summary>Ends every session, as the service does when it closes the connection.</summary>
        public void CloseConnections()
        {
            lock (_lock) foreach (var client in _clients) client.Tcp.Close();
        }

        /// <summary>What reached the service, oldest first: "connection order", or "connection closed".</summary>
        public List<string> Log
        {
            get { lock (_lock) return _log.ToList(); }
        }

        public string SmsCode(string phone)
        {
            lock (_lock) return _smsCodes.GetValueOrDefault(phone);
        }

        public void AddRechargeCode(string code, int days)
        {
            lock (_lock) _rechargeCodes[code] = days;
        }

        public void GiveScore(string user, int score)
        {
            lock (_lock) _accounts[user].Score += score;
        }

        /// <summary>A new draw joins the lottery's history and is pushed to every connected client.</summary>
        public void AddDraw(string lid, string num, string number)
        {
            List<Client> clients;
            lock (_lock)
            {
                if (!_draws.TryGetValue(lid, out var draws)) { Console.WriteLine("no lottery " + lid); return; }
                draws.Add(new Draw { num = num, number = number, time = DateTime.Now });
                clients = _clients.ToList();
            }
            foreach (var client in clients) Reply(client, "planUpDate", new { lid, plandate = num });
        }

        private IEnumerable<JsonNode> Lotteries => _data["lotteries"].AsArray();

        private void Serve(Client client)
        {
            var stream = client.Tcp.GetStream();
            var decoder = Encoding.UTF8.GetDecoder();
            var buffer = new byte[4096];
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            var text = new StringBuilder();
            try
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    text.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                    int end;
                    while ((end = text.ToString().IndexOf(Split, StringComparison.Ordinal)) >= 0)
                    {
                        string msg = text.ToString(0, end);
                        text.Remove(0, end + Split.Length);
                        int space = msg.IndexOf(' ');
                        Handle(client, space < 0 ? msg : msg[..space], space < 0 ? "{}" : msg[(space + 1)..]);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            client.Tcp.Close();
            lock (_lock)
            {
                _clients.Remove(client);
                _log.Add(client.Id + " closed");
            }
        }

        private void Handle(Client client, string order, string json)
        {
            Console.WriteLine($"{client.Id} < {order} {json}");
            lock (_lock) _log.Add(client.Id + " " + order);
            object reply;
            try
            {
                lock (_lock) reply = Answer(client, order, JsonNode.Parse(json));
            }
            catch (Exception e)
            {
                reply = Refuse("请求格式错误 " + e.Message);
            }
            if (reply is Refusal refusal) Reply(client, "error", refusal.Text);
            else if (reply != null) Reply(client, order, reply);
        }

        private class Refusal { public string Text; }

        private static Refusal Refuse(string text) => new Refusal { Text = text };

        private object Answer(Client client, string order, JsonNode req)
        {
            string Str(string name) => (string)req[name];
            var user = client.User;
            switch (order)
            {
                case "heartbeat":
                    return AnswerHeartbeats ? new { } : null;
                case "reg":
                    if (_accounts.ContainsKey(Str("username"))) return Refuse("用户名已存在");
                    if (Str("password") != Str("repassword")) return Refuse("两次密码不一致");
                    _accounts[Str("username")] = new Account { Name = Str("username"), Pwd = MD5(Str("password")), QQ = Str("qq"), OverTime = DateTime.Now };
                    return new { username = Str("username") };
                case "regsms":
                    _smsCodes[Str("phone")] = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                    Console.WriteLine($"SMS to {Str("phone")}: {_smsCodes[Str("phone")]}");
                    return new { phone = Str("phone") };
                case "phonereg":
                    if (_smsCodes.GetValueOrDefault(Str("phone")) != Str("code")) return Refuse("验证码错误");
                    if (_accounts.ContainsKey(Str("phone"))) return Refuse("手机号已注册");
                    if (Str("password") != Str("repassword")) return Refuse("两次密码不一致");
                    _smsCodes.Remove(Str("phone"));
                    _accounts[Str("phone")] = new Account { Name = Str("phone"), Pwd = MD5(Str("password")), QQ = "", OverTime = DateTime.Now };
                    return new { username = Str("phone") };
                case "login":
                    if (!_accounts.TryGetValue(Str("nick"), out var account) || account.Pwd != Str("pwd")) return Refuse("用户名或密码错误");
                    client.User = account;
                    return new { username = account.Name, over_time = account.OverTime.ToString(TimeFormat), now_time = DateTime.Now.ToString(TimeFormat) };
                case "retrieveThePassword":
                    if (!_accounts.TryGetValue(Str("username"), out account) || account.QQ != Str("qq")) return Refuse("用户名与QQ不符");
                    if (Str("password") != Str("repassword")) return Refuse("两次密码不一致");
                    account.Pwd = MD5(Str("password"));
                    return new { };
                case "version": return _data["version"];
                case "ad": return _data["ad"];
                case "softad": return _data["softad"];
                case "buyRechangeCode": return _data["buyRechangeCode"];
                case "customerServiceQQ": return _data["customerServiceQQ"];
                case "getLotteryId":
                    return Lotteries.Select(l => new { Lottery_id = (string)l["Lottery_id"], Lottery_name = (string)l["Lottery_name"] });
                case "getPlanner":
                    return PlannerAndPlan(Lotteries.First());
                case "newGetPlanner":
                    return Lotteries.Select(l => new { lotteryId = (string)l["Lottery_id"], lotteryData = PlannerAndPlan(l) });
                case "newPlay":
                case "historyPlay":
                case "getPlanResult":
                case "getPlanResult2":
                    return AnswerLottery(order, req);
            }
            if (user == null) return Refuse(order == "pwd" || order == "membertime" || order == "rechargeCode" || order == "scoreExDate" ? "请先登录" : "未知指令 " + order);
            switch (order)
            {
                case "pwd":
                    if (user.Pwd != MD5(Str("oldpassword"))) return Refuse("原密码错误");
                    if (Str("newpassword") != Str("repassword")) return Refuse("两次密码不一致");
                    user.Pwd = MD5(Str("newpassword"));
                    return new { };
                case "membertime":
                    return new { over_time = user.OverTime.ToString(TimeFormat), now_time = DateTime.Now.ToString(TimeFormat), score = user.Score };
                case "rechargeCode":
                    if (!_rechargeCodes.Remove(Str("rechangecode"), out var days)) return Refuse("充值码无效");
                    user.OverTime = (user.OverTime > DateTime.Now ? user.OverTime : DateTime.Now).AddDays(days);
                    return new { days };
                case "scoreExDate":
                    days = int.Parse(Str("days"));
                    if (days <= 0 || user.Score < days * ScorePerDay) return Refuse("积分不足");
                    user.Score -= days * ScorePerDay;
                    user.OverTime = (user.OverTime > DateTime.Now ? user.OverTime : DateTime.Now).AddDays(days);
                    return new { score = user.Score };
            }
            return Refuse("未知指令 " + order);
        }

        private object AnswerLottery(string order, JsonNode req)
        {
            string lid = (string)req[order == "newPlay" ? "choose_id" : "lotteryId"];
            var lottery = Lotteries.FirstOrDefault(l => (string)l["Lottery_id"] == lid);
            if (lottery == null) return Refuse("没有彩种 " + lid);
            var draws = _draws[lid];
            if (order == "newPlay")
            {
                var last = draws[^1];
                return new { last.num, last.number, date_time = last.time.ToString(TimeFormat), next_time = last.time.AddMinutes((int)lottery["spacing_minutes"]).ToString(TimeFormat) };
            }
            if (order == "historyPlay")
                return new { lid, historyPlay = draws.AsEnumerable().Reverse().Select(d => new { d.num, d.number }) };

            var recent = draws.TakeLast(int.Parse((string)req["phasecount"])).ToList();
            var results = new List<object>();
            foreach (var title in JsonSerializer.Deserialize<List<string>>((string)req["planname"]))
            {
                var plan = lottery["plans"].AsArray().FirstOrDefault(p => (string)p["title"] == title);
                if (plan == null) return Refuse("没有方案 " + title);
                var content = plan["content"].AsArray().Select(c => (string)c).ToList();
                results.Add(new { planname = title, plan = string.Concat(recent.Select(d => content.Contains(d.number.Split(',')[0]) ? '1' : '0')) });
            }
            return new { lid, planer = (string)req["planer"], phasecount = (string)req["phasecount"], planDatas = results };
        }

        private static object PlannerAndPlan(JsonNode lottery) => new
        {
            planer = lottery["planer"],
            planname = lottery["plans"].AsArray().Select(p => new { title = p["title"], content = p["content"] })
        };

        private void Reply(Client client, string order, object data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(order + " " + (data as string ?? JsonSerializer.Serialize(data)) + Split);
            try
            {
                lock (client) client.Tcp.GetStream().Write(bytes);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        private static string MD5(string text) =>
            Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();
    }
}
