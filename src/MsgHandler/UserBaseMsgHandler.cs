/*
 * Manages a logged-in session. Public methods forward account requests to a ServerApi it owns, and
 * ReceiveAnalyticDataToView dispatches replies by order word to handlers that show a message,
 * raise an event or update the expiry state. A login reply records the expiry time and an offset
 * between the local and server clocks, then starts a heartbeat thread and a one-second countdown
 * thread that share those fields. When a heartbeat goes unanswered, the heartbeat thread replaces
 * the ServerApi and logs in again, and the resulting login reply starts a fresh heartbeat thread.
 * ExitLogin sets a flag that stops both loops.
 */
namespace Socket.MsgHandler
{
    using Socket.DataPackRecive;
    using Socket.SocketBase;
    using Socket.Tools;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class UserBaseMsgHandler : IMsgHandler
    {
        /// <summary>
        /// Invoked by ExitLogin. It is a public delegate field rather than an event, so any code
        /// can assign it or call it.
        /// </summary>
        public Action evnetUserDueHandle;

        #region 返回数据
        /// <summary>
        /// login返回
        /// </summary>
        public event Action<bool> eventLogin;
        /// <summary>
        /// 手机号注册返回
        /// </summary>
        public event Action<bool> eventPhoneRegister;
        /// <summary>
        /// 注册返回
        /// </summary>
        public event Action<bool> eventRegister;
        /// <summary>
        /// 修改密码返回
        /// </summary>
        public event Action<bool> eventChangePassWord;

        /// <summary>
        /// 找回密码
        /// </summary>
        public event Action<bool> eventRetrieveThePassword;

        /// <summary>
        /// 充值成功
        /// </summary>
        public event Action eventRechargeSuccess;

        /// <summary>
        /// 密令充值成功
        /// </summary>
        public event Action eventScoreExDate;

        /// <summary>
        /// 余额充值成功
        /// </summary>
        public event Action eventAmountExDate;


        /// <summary>
        /// 广告返回
        /// </summary>
        public event Action<StartAdvertising> eventAdvertisement;

        /// <summary>
        /// 充值码购买清单返回
        /// </summary>
        public event Action<List<RechargeLinkList>> eventBuyRechangeCode;
        /// <summary>
        /// QQ群方案剔除事件
        /// 参数1：被移除的方案们
        /// 参数2：QQ群
        /// 参数3：是否服务器移除
        /// </summary>
        public event Action<List<string>, string, bool> EventPlanResultUserExpired;

        #endregion


        #region 确认期限
        /// <summary>
        /// 用户是否已到期
        /// </summary>
        public bool UserExpiry => _ExpiryTime < DateTime.Now + _ServerTimeAndLocalTimeDifference;
        /// <summary>
        /// 用户是否已进入到期前一小时
        /// </summary>
        public bool UserExpiryFor1Hours => (DateTime.Now + _ServerTimeAndLocalTimeDifference) - _ExpiryTime > TimeSpan.Parse("-01:00:00");


        /// <summary>
        /// Set from over_time by ReceiveLogin and ReceiveMembertime. For example, with an expiry of
        /// 12:00, an adjusted clock of 11:30 gives -30 min, which is above -1 h, so
        /// UserExpiryFor1Hours is true; at 10:30 it is false.
        /// </summary>
        private System.DateTime _ExpiryTime;
        #endregion


        #region 剩余时间的属性

        /// <summary>
        /// Text of the remaining time last computed by the countdown thread, formatted by
        /// TimeTools.RemainingTimeShow.
        /// </summary>
        public string StrReTime => TimeTools.RemainingTimeShow(_ReminingTime);

        #endregion


        #region 私人变量
        /// <summary>
        /// Milliseconds the countdown thread sleeps between recalculations.
        /// </summary>
        private int refTime = 1000;//剩余时间刷新频率
        /// <summary>
        /// Once ExitLogin sets this, both background loops stop and later login replies are
        /// ignored; nothing here resets it.
        /// </summary>
        private bool threadExit = false;//退出剩余时间线程
        private DateTime _NowServerTime;
        /// <summary>
        /// Local time minus server time, captured at login with five extra seconds and again on
        /// each membertime reply; protected so SollaLioMsgHandler's countdown can use it.
        /// </summary>
        protected TimeSpan _ServerTimeAndLocalTimeDifference;
        private Thread threadRefRemainingTime;
        private Thread threadHead;//心跳线程
        /// <summary>
        /// 用户名
        /// </summary>
        protected string _UserName;
        /// <summary>
        /// 剩余时间
        /// </summary>
        private TimeSpan _ReminingTime;
        /// <summary>
        /// 服务器
        /// </summary>
        internal ServerApi _server;
        #endregion


        #region 心跳参数
        private System.Threading.Timer HeartTimer;
        /// <summary>
        /// Cleared by Head before each heartbeat and set by ReceiveHeartbeat when a reply arrives;
        /// if it is still false after the wait, no reply came.
        /// </summary>
        public bool HeartBeatRetrun = false;//标记心跳返回

        #endregion

        #region 其他
        /// <summary>
        /// True from a heartbeat-driven reconnect until the resulting login reply is handled, so
        /// that reply restarts only the heartbeat.
        /// </summary>
        private bool _headReconnet = false;
        /// <summary>
        /// Connection settings kept so Head can build a replacement ServerApi with the same
        /// arguments.
        /// </summary>
        private string _uri;
        private int _prot;
        private string _softId;
        private string _splitStr;
        /// <summary>
        /// 消息框架构的引用
        /// </summary>
        protected IMsgBox _msgbox;
        private string _userid;
        /// <summary>
        /// Password from the last Login call, reused for the automatic re-login.
        /// </summary>
        private string _password;
        #endregion




        #region 初始化
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="prot"></param>
        /// <param name="msgBox"></param>
        /// <param name="splitStr"></param>
        public UserBaseMsgHandler(string uri, int prot, string softId, IMsgBox msgBox, string splitStr = "&sup;")
        {
            // The handler passes itself as the ServerApi's message handler, so replies reach
            // ReceiveAnalyticDataToView.
            _server = new ServerApi(uri, prot, softId, this, msgBox, splitStr);
            _msgbox = msgBox;
            _splitStr = splitStr;
            _softId = softId;
            _prot = prot;
            _uri = uri;
            // A quit event from the server leads to ExitLogin, which stops the background loops.
            _server.eventQuitLogin += ExitLogin;
        }
        #endregion

        #region 接收数据

        /// <summary>
        /// 消息处理调用的方法
        /// </summary>
        public virtual void ReceiveAnalyticDataToView(string data, string title)
        {
            // Each case matches the order word ServerApi sent, and regsms replies are dropped.
            switch (title)
            {
                case "login":
                    ReceiveLogin(data);
                    break;
                case "reg":
                    ReceiveRegister(data);
                    break;
                case "pwd":
                    ReceiveChangePassWord(data);
                    break;
                case "retrieveThePassword":
                    ReceiveRetrieveThePassword(data);
                    break;
                case "membertime":
                    ReceiveMembertime(data);
                    break;
                case "scoreExDate":
                    ReceiveScoreExDate(data);
                    break;
                case "amountExDate":
                    ReceiveAmountExDate(data);
                    break;
                case "rechargeCode":
                    ReceiveRechargeCode(data);
                    break;
                case "returnIntegral":
                    ReceiveReturnIntegral(data);
                    break;
                case "ad":
                    ReceiveAdvertisement(data);
                    break;
                case "buyRechangeCode":
                    ReceiveBuyRechangeCode(data);
                    break;
                case "phonereg":
                    ReceivePhoneRegister(data);
                    break;
                case "heartbeat":
                    ReceiveHeartbeat(data);
                    break;
                case "regsms":
                    break;
                default:
                    // Unrecognised titles are shown raw in the message box, with the title and the
                    // data.
                    _msgbox.Show(title, data, "");
                    break;
            }
        }

        #endregion

        #region 发送数据
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="pass"></param>
        public void Login(string userid, string pass)
        {
            // Stored before sending so the password is still available if Head must log in again.
            _userid = userid;
            _password = pass;
            _server.Login(userid, pass);
        }

        /// <summary>
        /// 发送验证码到手机
        /// </summary>
        /// <param name="soft_id"></param>
        /// <param name="phone"></param>
        public void sendVertifyCode(string soft_id, string phone)
        {
            _server.vertifyCode(soft_id, phone);
        }

        /// <summary>
        /// 使用手机验证注册
        /// </summary>
        /// <param name="soft_id"></param>
        /// <param name="phone"></param>
        /// <param name="code"></param>
        /// <param name="password"></param>
        /// <param name="repassword"></param>
        public void RegisterPhone(string soft_id, string phone, string code, string password, string repassword)
        {
            _server.registerPhone(soft_id, phone, code, password, repassword);
        }

        /// <summary>
        /// 请求广告
        /// </summary>
        public void Advertisement()
        {
            _server.Advertisement();
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldpassword"></param>
        /// <param name="newpassword"></param>
        /// <param name="repassword"></param>
        public void ChangePasswork(string oldpassword, string newpassword, string repassword)
        {
            // _UserName is the name from the last login reply and stays null until a login
            // succeeds.
            _server.pwd(_UserName, oldpassword, newpassword, repassword);
        }

        /// <summary>
        /// 找回密码
        /// </summary>
        public void retrieveThePassword(string userName, string QQ, string passWord, string rePassWord)
        {
            _server.retrieveThePassword(userName, QQ, passWord, rePassWord);
        }

        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        /// <param name="repassword"></param>
        /// <param name="QQ"></param>
        /// <param name="code"></param>
        public void register(string userName, string passWord, string repassword, string QQ, string code)
        {
            _server.register(userName, passWord, repassword, QQ, code);
        }

        /// <summary>
        /// 获得充值码购买清单
        /// </summary>
        public void buyRechangeCode()
        {
            _server.BuyRechangeCode();
        }

        /// <summary>
        /// 充值码充值
        /// </summary>
        /// <param name="text"></param>
        public void rechargeCode(string text)
        {
            _server.rechargeCode(text);
        }

        /// <summary>
        /// 解卡充值
        /// </summary>
        /// <param name="days">天数</param>
        /// <param name="flag">标记充值类型 ，1解绑卡，2充值密令，3充值余额</param>
        /// <param name="mealid">套餐id</param>
        public void scoreExDate(string days, string flag, string mealid)
        {
            _server.scoreExDate(days, flag, mealid);
        }



        #endregion

        private void ReceiveHeartbeat(string data)
        {
            // Any heartbeat reply counts; its content is not read.
            HeartBeatRetrun = true;
        }

        #region 用户资质管理


        #region 用户资质接收相关
        protected virtual void ReceiveLogin(string msg)
        {
            try
            {
                // After ExitLogin, late login replies are ignored, so no thread is restarted.
                if (threadExit) return;
                var oLogin = Json<Login301>(msg);
                _ExpiryTime = DateTime.Parse(oLogin.over_time);
                _NowServerTime = DateTime.Parse(oLogin.now_time);
                // The offset is local time minus server time plus five seconds; a local time of
                // 10:00:00 and a server time of 09:59:50 give 15 s.
                _ServerTimeAndLocalTimeDifference = (DateTime.Now - _NowServerTime) + TimeSpan.Parse("00:00:05");
                // A new heartbeat thread starts on a reconnect, because Head returns after
                // reconnecting, or when no heartbeat thread is running.
                if (_headReconnet || threadHead == null || !threadHead.IsAlive)
                {
                    threadHead = new Thread(() =>
                    {
                        Head();
                    });
                    threadHead.IsBackground = true;
                    threadHead.Name = "心跳线程";
                    threadHead.Start();
                }

                // A reconnect login stops here: the countdown thread is still running, and the
                // view is not told about a new login.
                if (_headReconnet)
                {
                    _headReconnet = false;
                    Console.WriteLine("connet 重连成功！");
                    return;
                }

                // Only one countdown thread runs; it is created on the first login or after the
                // earlier one has ended.
                if (threadRefRemainingTime == null || !this.threadRefRemainingTime.IsAlive)
                {

                    this.threadRefRemainingTime = new Thread(() =>
                    {
                        RefUserRemainingTime();
                    });
                    this.threadRefRemainingTime.IsBackground = true;
                    this.threadRefRemainingTime.Name = "计时线程";
                    this.threadRefRemainingTime.Start();
                }

                // Reached only on a user-initiated login, so LoginSuccessful and eventLogin never
                // fire for an automatic reconnect.
                _UserName = oLogin.username;

                LoginSuccessful();
                eventLogin?.Invoke(true);
            }
            catch (Exception e)
            {
                // Parse and deserialization failures are shown with the exception, the title and
                // the raw reply, and eventLogin is not raised.
                _msgbox.Show(e.ToString(), "login", msg);
            }


        }

        private void RefMenberTime(string data)
        {
            try
            {
                var oMemberTime = Json<Membertime>(data);

                if (oMemberTime.over_time > oMemberTime.now_time)
                {
                    _ExpiryTime = oMemberTime.over_time;
                    _NowServerTime = oMemberTime.now_time;
                    _ServerTimeAndLocalTimeDifference = DateTime.Now - _NowServerTime;
                }
                else
                {
                    UserExpiredProcessing();
                }
            }
            catch (Exception)
            { }
        }



        private void ReceiveRegister(string data)
        {
            // Reaching this case counts as success; data is not inspected, and the same holds for
            // the other confirmation handlers below.
            _msgbox.Show("注册成功！");
            eventRegister?.Invoke(true);
        }

        private void ReceivePhoneRegister(string data)
        {
            _msgbox.Show("注册成功！");
            eventPhoneRegister?.Invoke(true);
        }

        private void ReceiveChangePassWord(string data)
        {
            _msgbox.Show("修改密码成功！");
            eventChangePassWord?.Invoke(true);
        }

        private void ReceiveRetrieveThePassword(string data)
        {
            _msgbox.Show("修改成功！");
            eventRetrieveThePassword?.Invoke(true);
        }

        private void ReceiveRechargeCode(string data)
        {
            _msgbox.Show("充值成功！");
            // The hook runs before membertime is requested, so a subclass still sees the old
            // expiry.
            OverdueUserRecharge();
            eventRechargeSuccess?.Invoke();
            // Asks the server for the new expiry, which ReceiveMembertime applies.
            UserLeftTime();
        }

        protected virtual void OverdueUserRecharge() { }

        private void ReceiveScoreExDate(string data)
        {
            _msgbox.Show("充值成功！");
            eventScoreExDate?.Invoke();
            UserLeftTime();
        }

        private void ReceiveAmountExDate(string data)
        {
            _msgbox.Show("充值成功！");
            eventAmountExDate?.Invoke();
            UserLeftTime();
        }

        private void ReceiveAdvertisement(string data)
        {
            var startadd = Json<StartAdvertising>(data);
            eventAdvertisement?.Invoke(startadd);
        }
        private void ReceiveBuyRechangeCode(string data)
        {
            var list = Json<List<RechargeLinkList>>(data);
            eventBuyRechangeCode?.Invoke(list);
        }
        private void ReceiveReturnIntegral(string data)
        {
        }
        #endregion

        /// <summary>
        /// Unlike ReceiveLogin, this offset has no five-second margin.
        /// </summary>
        protected virtual void ReceiveMembertime(string data)
        {
            var oMemberTime = Json<Membertime>(data);
            _ExpiryTime = oMemberTime.over_time;
            _NowServerTime = oMemberTime.now_time;
            _ServerTimeAndLocalTimeDifference = DateTime.Now - _NowServerTime;
        }

        protected virtual void LoginSuccessful()
        {

        }

        private void RefUserRemainingTime(bool loop = true)
        {


            // With loop set to false the body runs once.
            do
            {
                if (threadExit)
                {
                    break;

                }
                // Sleeps first, so the first remaining time appears about a second after login.
                Thread.Sleep(refTime);

                // Adds the offset to the local time, the same adjustment UserExpiry uses.
                var localTime = DateTime.Now + _ServerTimeAndLocalTimeDifference;

                // While expired, asks the server for a fresh expiry and waits an extra ten
                // seconds, so the request goes out about every eleven seconds instead of every
                // second.
                if (this._ExpiryTime < localTime)
                {
                    UserExpiration();
                    Thread.Sleep(10000);
                }

                // Becomes negative once the expiry has passed.
                _ReminingTime = _ExpiryTime - localTime;
            } while (loop);
        }

        /// <summary>
        /// 向服务器请求一次剩余时间
        /// </summary>
        public void UserExpiration()
        {
            UserLeftTime();
        }

        protected void UserLeftTime()
        {
            _server.membertime();
        }

        protected virtual void UserExpiredProcessing() { }

        public void ExitLogin()
        {
            // Both background loops check this flag on their next pass, so each may finish its
            // current sleep first.
            threadExit = true;
            evnetUserDueHandle?.Invoke();
        }

        private void Head()
        {

            while (!threadExit)
            {
                // Cleared before sending, so only a reply that follows this heartbeat can set it.
                HeartBeatRetrun = false;
                _server.Heartbeat();
                // Nine seconds is both the heartbeat interval and the reply timeout.
                Thread.Sleep(9000);


                if (!HeartBeatRetrun && !threadExit)
                {
                    // Unsubscribes from the old ServerApi first, so a quit event raised while the
                    // old connection shuts down cannot reach ExitLogin and end the session.
                    _server.eventQuitLogin -= ExitLogin;
                    _server.ThreadDispose();
                    Thread.Sleep(100);
                    // If building the new connection throws SockQuitException, the loop goes round
                    // again and sends the next heartbeat through the previous _server.
                    try
                    {
                        _server = new ServerApi(_uri, _prot, _softId, this, _msgbox, _splitStr);
                    }
                    catch (SockQuitException) { continue; }

                    _server.eventQuitLogin += ExitLogin;
                    // Marks the coming login as a reconnect, so ReceiveLogin starts a new
                    // heartbeat thread and skips the rest.
                    _headReconnet = true;
                    // The re-login uses _UserName from the last login reply together with the
                    // stored password.
                    _server.Login(_UserName, _password);
                    // Waits two seconds before ConnetNewPlay, which gives the login request a head
                    // start on the new connection.
                    Thread.Sleep(2000);
                    ConnetNewPlay();
                    // This heartbeat thread ends here, and the login reply starts its replacement.
                    return;
                }
            }
        }
        /// <summary>
        /// Hook called after a reconnect; SollaLioMsgHandler uses it to request the draw data
        /// again.
        /// </summary>
        protected virtual void ConnetNewPlay() { }
        #endregion
        #region 公共类

        /// <summary>
        /// 反序列化到指定类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        protected T Json<T>(string data)
        {
            // Newtonsoft returns null for a JSON null, so callers that read fields would throw;
            // malformed text throws a Newtonsoft exception.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
        }
        #endregion

    }
}
