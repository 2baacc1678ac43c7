// Stands in for brabevel's live-push service (https://api.livepush.example/), which can't be reached here.
// State is kept in memory. Sign-in, billing and the relay are plain stand-ins: a login code is taken as
// scanned at its first check, a trade stays unpaid until a test calls MarkPaid, and a job only keeps its
// state and messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using brabevel.utils;
using Newtonsoft.Json;
using QRCoder;

namespace ApiServer
{
    public class Server
    {
        class UserState
        {
            public string UID, SessionID, PushServer, PushCode;
            public int VIP;
            public long LeftLiveTime;
            public int JobStatus = 1;
            public Dictionary<string, LiveSite> Sites = new Dictionary<string, LiveSite>();
            public List<string> JobMessages = new List<string>();
            public List<string> UserMessages = new List<string> { "欢迎使用brabevel" };
        }

        class Trade
        {
            public string UID;
            public int LiveTime;
            public bool AcceptUpgrade;
            public bool Paid;
        }

        static readonly string[] SiteNames = { "哔哩哔哩直播", "斗鱼直播", "虎牙直播", "抖音直播" };
        readonly HttpListener listener = new HttpListener();
        readonly string prefix;
        readonly object gate = new object();
        readonly HashSet<string> loginCodes = new HashSet<string>();
        readonly Dictionary<string, UserState> users = new Dictionary<string, UserState>();
        readonly Dictionary<string, Trade> trades = new Dictionary<string, Trade>();
        int counter = 1000;

        public Server(int port)
        {
            prefix = "http://localhost:" + port + "/";
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// Billing stand-in: only a test marks a trade paid.
        /// </summary>
        public void MarkPaid(string outTradeNo)
        {
            lock (gate)
            {
                Trade trade = trades[outTradeNo];
                if (trade.Paid) return;
                trade.Paid = true;
                UserState usr = users[trade.UID];
                usr.LeftLiveTime += trade.LiveTime * 60;
                if (trade.AcceptUpgrade) usr.VIP = usr.VIP == 1 ? 2 : 1;
            }
        }

        void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context = listener.EndGetContext(ar);
            listener.BeginGetContext(OnRequest, null);
            int status = 200;
            string body;
            try
            {
                string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (gate)
                {
                    body = Handle(context.Request, text, ref status);
                }
            }
            catch (Exception)
            {
                status = 400;
                body = Reply(1, "请求无效");
            }
            byte[] b = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(b, 0, b.Length);
            context.Response.Close();
        }

        string Handle(HttpListenerRequest request, string text, ref int status)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
            string call = parts.Length > 1 ? parts[1] : "";
            string uid = parts.Length > 2 ? parts[2] : "";
            if (call == "QRLogin")
            {
                return QRLogin(JsonConvert.DeserializeObject<rest_QRLogin_Req>(text));
            }
            if (call == "GetAllSites")
            {
                return JsonConvert.SerializeObject(new rest_GetAllSites_Res { Message = "", SiteList = Catalogue(new Dictionary<string, LiveSite>()) });
            }
            UserState usr;
            if (!users.TryGetValue(uid, out usr) || usr.SessionID != request.Headers["sessionid"])
            {
                status = 401;
                return Reply(1, "请先登录");
            }
            switch (call)
            {
                case "UserProfile":
                    var profile = new rest_UserProfile_Res { Message = "", UserID = usr.UID, VIP = usr.VIP, LeftLiveTime = usr.LeftLiveTime,
                        PushServer = usr.PushServer, PushCode = usr.PushCode, SelectedSites = Catalogue(usr.Sites), UserMessages = new List<string>(usr.UserMessages) };
                    usr.UserMessages.Clear();
                    return JsonConvert.SerializeObject(profile);
                case "SelectedSites":
                    var selected = JsonConvert.DeserializeObject<rest_SelectedSites_Req>(text);
                    if (selected.Command != 1) return Reply(1, "不支持的命令");
                    foreach (var site in selected.Sites) usr.Sites[site.Key] = site.Value;
                    return Reply(0, "");
                case "WXCreateJob":
                    var job = JsonConvert.DeserializeObject<rest_WXCreateJob_Req>(text);
                    if (job.Sites == null || job.Sites.Count == 0) return Reply(1, "请选择直播平台");
                    foreach (var site in job.Sites)
                    {
                        if (string.IsNullOrEmpty(site.Value.LiveServer) || string.IsNullOrEmpty(site.Value.LiveCode))
                            return Reply(1, site.Key + " 没有推流地址或推流码");
                    }
                    usr.JobStatus = 2;
                    usr.JobMessages.Add("直播已开始: " + string.Join(", ", job.Sites.Keys));
                    return Reply(0, "");
                case "CloseJob":
                    usr.JobStatus = 1;
                    usr.JobMessages.Add("直播已停止");
                    return Reply(0, "");
                case "JobStatus":
                    var jobStatus = new rest_JobStatus_Res { Message = "", JobStatus = usr.JobStatus, JobMessages = new List<string>(usr.JobMessages) };
                    usr.JobMessages.Clear();
                    return JsonConvert.SerializeObject(jobStatus);
                case "CreateTrade":
                    var trade = JsonConvert.DeserializeObject<rest_CreateTrade_Req>(text);
                    if (trade.Channel < 1 || trade.Channel > 3) return Reply(1, "不支持的支付方式");
                    string no = "T" + (++counter);
                    trades[no] = new Trade { UID = usr.UID, LiveTime = trade.LiveTime, AcceptUpgrade = trade.AcceptUpgrade };
                    var created = new rest_CreateTrade_Res { Message = "", OutTradeNo = no };
                    if (trade.Channel == 3) created.TradeInfo = prefix + "pay/" + no;
                    else created.QRImage = QRImage(prefix + "pay/" + no);
                    return JsonConvert.SerializeObject(created);
                case "QueryTrade":
                    var query = JsonConvert.DeserializeObject<rest_QueryTrade_Req>(text);
                    Trade found;
                    if (!trades.TryGetValue(query.OutTradeNo ?? "", out found) || found.UID != usr.UID) return Reply(1, "订单不存在");
                    return JsonConvert.SerializeObject(new rest_QueryTrade_Res { Message = "", TradeStatus = found.Paid ? 1 : 0 });
            }
            status = 404;
            return Reply(1, "未知的调用");
        }

        string QRLogin(rest_QRLogin_Req login)
        {
            var res = new rest_QRLogin_Res { Message = "" };
            if (login.Cmd == 0)
            {
                res.QRCode = "L" + (++counter);
                res.QRImage = QRImage(res.QRCode);
                loginCodes.Add(res.QRCode);
                return JsonConvert.SerializeObject(res);
            }
            if (login.Code == null || !loginCodes.Remove(login.Code))
            {
                res.Result = 1;
                res.Message = "登录码无效，请重新扫码";
                return JsonConvert.SerializeObject(res);
            }
            var usr = new UserState { UID = (++counter).ToString(), SessionID = Guid.NewGuid().ToString("N"), PushServer = "rtmp://localhost:1935/live/" };
            usr.PushCode = "live_" + usr.UID + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            users[usr.UID] = usr;
            res.UID = usr.UID;
            res.SessionID = usr.SessionID;
            return JsonConvert.SerializeObject(res);
        }

        static Dictionary<string, LiveSite> Catalogue(Dictionary<string, LiveSite> saved)
        {
            var sites = new Dictionary<string, LiveSite>();
            foreach (var name in SiteNames)
            {
                LiveSite site;
                saved.TryGetValue(name, out site);
                sites[name] = new LiveSite { Site = name, LiveServer = site == null ? "" : site.LiveServer, LiveCode = site == null ? "" : site.LiveCode };
            }
            return sites;
        }

        static string QRImage(string text)
        {
            var data = new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
            return "data:image/png;base64," + Convert.ToBase64String(new PngByteQRCode(data).GetGraphic(5));
        }

        static string Reply(int result, string message)
        {
            return JsonConvert.SerializeObject(new { Result = result, Message = message });
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5960;
            new Server(port).Start();
            Console.WriteLine("stand-in server listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
