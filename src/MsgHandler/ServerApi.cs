/*
 * Turns each client action into a text command for the server. Every public method builds a
 * payload, usually an anonymous object, and hands an order word to sendMsg. sendMsg joins the
 * order and the Newtonsoft JSON of the payload with one space and passes the result to the base
 * SocketHandler's Send. Nothing here waits for a reply; answers come back through the IMsgHandler
 * given to the constructor, whose ReceiveAnalyticDataToView switches on these same order words.
 * Payload property names are the wire keys, so renaming a variable or property changes the
 * protocol.
 */
namespace Socket.MsgHandler
{
    using Newtonsoft.Json;
    using Socket.SocketBase;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// 该类的所有请求都向服务器直接发送请求
    /// </summary>
    class ServerApi : SocketHandler
    {
        /// <summary>
        /// Software identifier, set once by the constructor and stamped into the login, register,
        /// password-recovery, ad, softad and version payloads.
        /// </summary>
        protected string softId;
        /// <summary>
        /// uri, prot, msgHandler, msgBox and splitStr go straight to SocketHandler; only softId is
        /// kept here.
        /// </summary>
        public ServerApi(string uri, int prot, string softId, IMsgHandler msgHandler, IMsgBox msgBox, string splitStr = "&sup;") : base(uri, prot, msgHandler, msgBox, splitStr)
        {
            this.softId = softId;
        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="pass"></param>
        public void Login(string userid, string pass)
        {
            // The password leaves the client only as the MD5 hex digest from MD5 below, under the
            // key pwd; the user id is sent under nick.
            var data = new
            {
                nick = userid,
                pwd = MD5(pass),
                from = "2",
                soft_id = softId
            };
            sendMsg("login", data);
        }

        /// <summary>
        /// 用户注册
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="QQ"></param>
        /// <param name="passWord"></param>
        public void register(string userName, string passWord, string repassword, string QQ, string code)
        {
            // Every failed check appends its own message, so the user sees all problems at once.
            // For example, a three-letter name with a five-character password yields the name
            // message and the password message together in one box.
            StringBuilder builder = new StringBuilder();
            // Lengths are read directly, so a null argument throws NullReferenceException before
            // anything is sent.
            if (userName.Length < 4)
                builder.Append("用户名要求大于4位。");
            if (passWord.Length < 6)
                builder.Append("密码应大于等于6位！");
            if (repassword != passWord)
                builder.Append("密码与重复密码不相等！");
            if (QQ.Length < 5)
                builder.Append("QQ号应大于5位！");

            // Any collected message stops here, and the reg order is not sent while a check fails.
            if (!string.IsNullOrEmpty(builder.ToString()))
            {
                _msgBox.Show(builder.ToString());
                return;
            }
            // Uses the named Register class rather than an anonymous object, so that class's
            // property names fix the JSON keys.
            var data = new DataPackSend.Register
            {
                username = userName,
                password = passWord,
                repassword = repassword,
                qq = QQ,
                code = code,
                soft_id = softId
            };

            sendMsg("reg", data);
        }

        /// <summary>
        /// Asks the server to send a verification code. soft_id comes from the caller here, not
        /// from the softId field, and UserBaseMsgHandler drops the regsms reply.
        /// </summary>
        public void vertifyCode(string soft_id, string phone)
        {
            var data = new
            {
                soft_id = soft_id,
                phone = phone
            };
            sendMsg("regsms", data);
        }
        /// <summary>
        /// Unlike register, this path runs no length or match checks; the server receives the
        /// values as given.
        /// </summary>
        public void registerPhone(string soft_id, string phone, string code, string password, string repassword)
        {
            var data = new
            {
                soft_id = soft_id,
                phone = phone,
                code = code,
                password = password,
                repassword = repassword
            };
            sendMsg("phonereg", data);
        }

        /// <summary>
        /// 用户修改密码
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="oldpassword">老密码</param>
        /// <param name="newpassword">新密码</param>
        /// <param name="repassword">重复密码</param>
        public void pwd(string userName, string oldpassword, string newpassword, string repassword)
        {
            // The names of the captured variables become the JSON keys, so the payload is an
            // object with oldpassword, newpassword and repassword.
            var data = new
            {
                oldpassword,
                newpassword,
                repassword
            };
            sendMsg("pwd", data);
        }

        /// <summary>
        /// 找回密码
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="QQ"></param>
        /// <param name="passWord"></param>
        /// <param name="rePassWord"></param>
        public void retrieveThePassword(string userName, string QQ, string passWord, string rePassWord)
        {
            var data = new DataPackSend.RetrieveThePassword
            {
                username = userName,
                qq = QQ,
                password = passWord,
                repassword = rePassWord,
                soft_id = softId
            };

            sendMsg("retrieveThePassword", data);
        }
        //请求用户从登录开始到现在使用了多久
        public void membertime()
        {
            // Bare order with no payload. ReceiveMembertime applies the reply to the expiry time
            // and the clock offset.
            sendMsg("membertime");
        }

        /// <summary>
        /// 密令充值
        /// </summary>
        /// <param name="days">充值天数</param>
        /// <param name="flag">判断充值类型</param>
        public void scoreExDate(string days, string flag, string mealid)
        {
            var data = new
            {
                days,
                flag,
                mealid
            };
            sendMsg("scoreExDate", data);
        }

        /// <summary>
        /// 余额充值
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="days">充值天数</param>
        /// <param name="flag">判断充值类型</param>
        public void amountExDate(string username, string days, string flag, string mealid)
        {
            var data = new
            {
                days,
                flag,
                mealid
            };

            sendMsg("amountExDate", data);
        }

        /// <summary>
        /// 充值码充值
        /// </summary>
        /// <param name="rechangecode">充值码</param>
        public void rechargeCode(string rechangecode)
        {
            // Both rechargeCode overloads use the same order word; this one sends only the code,
            // and the other adds a qq key.
            var data = new
            {
                rechangecode
            };

            sendMsg("rechargeCode", data);
        }

        /// <summary>
        /// 充值码充值
        /// </summary>
        /// <param name="rechangecode">充值码</param>
        /// <param name="qq">QQ号</param>
        public void rechargeCode(string rechangecode, string qq)
        {
            var data = new
            {
                rechangecode,
                qq
            };

            sendMsg("rechargeCode", data);
        }

        /// <param name="username">用户名</param>
        public void returnIntegral(string username)
        {
            sendMsg("returnIntegral");
        }

        public void Advertisement()
        {
            // Uses the same type and soft_id as softad but adds choose = 1 and the ad order, which
            // ReceiveAdvertisement answers.
            var data = new
            {
                type = 2,
                soft_id = softId,
                choose = 1
            };
            sendMsg("ad", data);
        }

        public void BuyRechangeCode()
        {
            sendMsg("buyRechangeCode");
        }
        /// <summary>
        /// 发送心跳
        /// </summary>
        public void Heartbeat()
        {
            // UserBaseMsgHandler.Head calls this every nine seconds and treats a missing heartbeat
            // reply as a lost connection.
            sendMsg("heartbeat");
        }

        /// <summary>
        /// 软件广告
        /// </summary>
        public void softad()
        {
            var data = new
            {
                type = 2,
                soft_id = softId
            };
            sendMsg("softad", data);
        }

        /// <summary>
        /// 版本检查
        /// </summary>
        public void version()
        {
            // SollaLioMsgHandler.ReceiveVersion compares the reply with the client's Version
            // field.
            var data = new
            {
                type = 2,
                soft_id = softId
            };
            sendMsg("version", data);
        }

        /// <summary>
        /// 赔率统计
        /// </summary>
        /// <param name="city"></param>
        public void mainFrom(string city)
        {
            var data = new
            {
                city
            };
            // The order word homepage differs from the method name, and the server acts on the
            // order word.
            sendMsg("homepage", data);
        }

        /// <summary>
        /// 历史开奖
        /// </summary>
        /// <param name="city"></param>
        /// <param name="days"></param>
        public void historyticket(string city, string days)
        {
            var data = new
            {
                city,
                days
            };
            sendMsg("historyticket", data);
        }
        public void HistoryPlan(string city, string days)
        {
            var data = new
            {
                city,
                days
            };
            // historyplan is a different order from historyPlay below, which takes a lottery id
            // instead of city and days.
            sendMsg("historyplan", data);
        }

        /// <summary>
        /// 走势图
        /// </summary>
        /// <param name="city"></param>
        public void chart(string city)
        {
            var data = new
            {
                city
            };
            sendMsg("chart", data);
        }

        /// <summary>
        /// 高倍方案
        /// </summary>
        /// <param name="city"></param>
        public void maxCoupling(string city, string coupling, string page)
        {
            var data = new
            {
                city,
                coupling,
                page
            };
            sendMsg("maxCoupling", data);
        }

        /// <summary>
        /// 新开期验证
        /// </summary>
        public void newPlayProving(string flag, string lotteryId)
        {
            var data = new
            {
                flag,
                lotteryId,
            };
            // The trailing comma in the anonymous object is legal C# and adds no extra key.
            sendMsg("newPlayProving", data);
        }

        public void historyPlay(string lotteryId)
        {
            var data = new
            {
                lotteryId,
            };
            sendMsg("historyPlay", data);
        }
        /// <summary>
        /// 获取方案名字
        /// </summary>
        public void getPlanner()
        {
            // getPlanner and newGetPlanner are separate orders with different reply shapes;
            // SollaLioMsgHandler.GetPlanner picks one by soft id.
            sendMsg("getPlanner");
        }
        public void getPlanners()
        {
            sendMsg("newGetPlanner");
        }
        public void newPlay(string choose_id)
        {
            var data = new
            {
                choose_id,
            };
            sendMsg("newPlay", data);
        }

        /// <summary>
        /// 方案结果
        /// </summary>
        /// <param name="phasecount"></param>
        /// <param name="planer"></param>
        /// <param name="planname"></param>
        /// <param name="lotteryId"></param>
        public void getPlanResult(string phasecount, string planer, string planname, string lotteryId)
        {
            // planname arrives already JSON-encoded by the caller, so it is escaped a second time
            // here, and the server receives a string that holds a JSON array.
            var data = new
            {
                phasecount,
                planer,
                planname,
                lotteryId
            };
            sendMsg("getPlanResult", data);
        }
        /// <summary>
        /// 方案结果
        /// </summary>
        /// <param name="phasecount"></param>
        /// <param name="planer"></param>
        /// <param name="planname"></param>
        /// <param name="lotteryId"></param>
        public void getOnePlanResult(string phasecount, string planer, string planname, string lotteryId)
        {
            var data = new
            {
                phasecount,
                planer,
                planname,
                lotteryId
            };
            // Same payload as getPlanResult; only the order word getPlanResult2 differs, and its
            // reply raises a different event.
            sendMsg("getPlanResult2", data);
        }

        /// <summary>
        /// getPlanResult的QQ群版本
        /// </summary>
        /// <param name="phasecount"></param>
        /// <param name="planer"></param>
        /// <param name="planname"></param>
        /// <param name="lotteryId"></param>
        public void GetPlanResultForQQ(string phasecount, string planer, string planname, string lotteryId)
        {
            var data = new
            {
                phasecount,
                planer,
                planname,
                lotteryId
            };
            // Same four keys again, under the QQ-group order word.
            sendMsg("getPlanResultQqGroup", data);
        }
        /// <summary>
        /// 获得客服Q
        /// </summary>
        public void GetCustomerServiceQQ()
        {
            sendMsg("customerServiceQQ");
        }
        /// <summary>
        /// 下载彩种比对表
        /// </summary>
        public void GetLotteryId()
        {
            sendMsg("getLotteryId");
        }

        public void PostAdminQun()
        {
            sendMsg("postAdminQun");
        }
        public void foundQunList()
        {
            sendMsg("foundQunList");
        }
        /// <summary>
        /// 删除多个
        /// </summary>
        /// <param name="user_id"></param>
        public void batchDelete(string user_id)
        {
            // user_id is a single string; packing several ids into it is up to the caller.
            var data = new
            {
                user_id = user_id,
            };
            sendMsg("batchDelete", data);
        }
        public void managementOnline(string user_id, string flag)
        {
            var data = new
            {
                user_id = user_id,
                flag = flag//0关闭 1开启
            };

            sendMsg("managementOnline", data);
        }
        /// <summary>
        /// 兑换群时长
        /// </summary>
        /// <param name="mealid"></param>
        public void exchangeQun(string mealid)
        {
            var data = new
            {
                mealid = mealid
            };

            sendMsg("exchangeQun", data);
        }



        /// <summary>
        /// 新的注册API
        /// </summary>
        /// <param name="regUsername"></param>
        /// <param name="password"></param>
        /// <param name="repassword"></param>
        /// <param name="expire_time"></param>
        /// <param name="power"></param>
        public void newReg(string regUsername, string password, string repassword, string expire_time, string power)
        {
            // regUsername is sent under the key username.
            var data = new
            {
                username = regUsername,
                password = password,
                repassword = repassword,
                expire_time = expire_time,
                power = power
            };
            sendMsg("newReg", data);
        }

        /// <summary>
        /// 修改公告用的
        /// </summary>
        /// <param name="notice"></param>
        public void updateProclamation(string notice)
        {
            var data = new
            {
                notice = notice
            };

            sendMsg("updateProclamation", data);
        }

        public void sharePlanResult()
        {
        }
        /// <summary>
        /// 编辑权限用
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="power"></param>
        /// <param name="time"></param>
        public void editPermissions(string user_id, string power, string time)
        {
            var data = new
            {
                user_id = user_id,
                power = power,
                time = time
            };
            sendMsg("editPermissions", data);
        }

        public void SelectScoreEx() { sendMsg("selectScoreEx"); }
        /// <summary>
        /// The list serializes as a JSON array of integers under the key lids.
        /// </summary>
        public void addLidListToQQPush(System.Collections.Generic.List<int> lids)
        {
            var data = new
            {
                lids = lids
            };
            sendMsg("addLidList", data);
        }
        /// <summary>
        /// Builds the wire text as the order, one space, then the JSON. For example, mainFrom("x")
        /// sends homepage {"city":"x"}.
        /// </summary>
        private void sendMsg<T>(string order, T data)
        {
            Send(order + " " + JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Orders without a payload go out as the bare word, with no trailing space or JSON.
        /// </summary>
        private void sendMsg(string order)
        {
            Send(order);
        }


        /// <summary>
        /// Returns the MD5 digest of text as 32 lowercase hex characters, two per byte.
        /// </summary>
        public static string MD5(string text)
        {
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            // Encoding.ASCII turns every non-ASCII character into '?', so such passwords hash as
            // if those characters were question marks; a null text throws here.
            byte[] data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(text));
            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // x2 pads each byte to two digits, so 10 becomes 0a rather than a, which keeps the
                // length fixed at 32.
                sBuilder.AppendFormat("{0:x2}", data[i]);
            }
            return sBuilder.ToString();
        }
    }
}
