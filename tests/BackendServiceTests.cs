using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brabevel.Tests
{
    /// <summary>
    /// The service's jobs through globals.bks, as the program calls it, against the stand-in server.
    /// </summary>
    public class BackendServiceTests
    {
        /// <summary>
        /// Grows for the whole run and is never cleared, so a Contains check also matches messages
        /// from tests that ran earlier.
        /// </summary>
        static readonly List<string> messages = new List<string>();
        /// <summary>
        /// The static initializer starts the server once, before any test runs; the trade test
        /// keeps this instance so it can call MarkPaid.
        /// </summary>
        static readonly ApiServer.Server server = StartServer();

        static ApiServer.Server StartServer()
        {
            // the session file goes to a temporary folder
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "brabevel-tests-" + Guid.NewGuid().ToString("N")));
            // Same port that MalformedAnswers_AreCaught binds its own prefixes to, so the
            // program's calls must go to this port.
            ApiServer.Server s = new ApiServer.Server(5960);
            s.Start();
            // Hooked before getAllSites, so that call's messages are captured too; the lock guards
            // adds made from whichever thread shows a message.
            globals.bks.showSnacBar = msg => { lock (messages) messages.Add(msg); };
            globals.bks.getAllSites();
            return s;
        }

        static BackendService Login()
        {
            BackendService bks = globals.bks;
            Assert.True(bks.QRLogin());
            Assert.True(bks.CheckQRLogin());
            return bks;
        }

        static string PostToListener(string body, string origin = null)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                if (origin != null) wc.Headers["Origin"] = origin;
                // WebClient throws a WebException for a non-success status, which the tests catch
                // to read the status code.
                return wc.UploadString("http://localhost:5959/", body);
            }
        }

        [Fact]
        public async Task QRLogin_SavesSession_RestoredAtNextStart()
        {
            BackendService bks = globals.bks;
            Assert.True(bks.QRLogin());
            Assert.StartsWith("data:image/png;base64,", bks.QRLoginImg);
            Assert.True(bks.CheckQRLogin());
            string uid = bks.usr.userID;
            string session = bks.usr.sessionID;
            Assert.StartsWith("rtmp://", bks.usr.dlSvr);
            Assert.Contains(uid, bks.usr.dlPushCode);
            Assert.Contains("哔哩哔哩直播", bks.sites.Keys);

            // Replaces the in-memory user, so the values checked next can only come from the saved
            // session file.
            bks.usr = new WXUser();
            bks.loadConfigFromCookie2();
            Assert.Equal(uid, bks.usr.userID);
            await bks.checkLogin();
            Assert.Equal(session, bks.usr.sessionID);
            await bks.getUsrProfile(false);
            Assert.Contains(uid, bks.usr.dlPushCode);
        }

        [Fact]
        public void QRLogin_RefusedCode_ShowsServerMessage()
        {
            BackendService bks = globals.bks;
            Assert.True(bks.QRLogin());
            bks.QRLoginCode = "unknown";
            Assert.False(bks.CheckQRLogin());
            Assert.Contains("登录码无效，请重新扫码", messages);
        }

        [Fact]
        public void SessionFile_SegmentWithoutEquals_RestSkipped()
        {
            BackendService bks = globals.bks;
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + "brabevel\\";
            Directory.CreateDirectory(dir);
            // The trailing ';' leaves an empty last segment with no '=', and both pairs before it
            // must still be read.
            File.WriteAllText(dir + "brabevel.cfg", "userID=u1;sessionID=s1;");
            bks.usr = new WXUser();
            bks.loadConfigFromCookie2();
            Assert.Equal("u1", bks.usr.userID);
            Assert.Equal("s1", bks.usr.sessionID);
        }

        [Fact]
        public async Task MalformedAnswers_AreCaught()
        {
            BackendService bks = Login();
            using (HttpListener bad = new HttpListener())
            {
                foreach (string call in new[] { "GetAllSites", "CreateTrade", "QueryTrade" }) bad.Prefixes.Add("http://localhost:5960/users/" + call + "/");
                bad.Start();
                Task answer = Task.Run(() =>
                {
                    // Answers exactly three requests, one per call below; awaiting the task at the
                    // end therefore needs each call to send one request.
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext c = bad.GetContext();
                        // "{" is cut-off JSON, so each parse in the service fails.
                        byte[] b = Encoding.UTF8.GetBytes("{");
                        c.Response.OutputStream.Write(b, 0, b.Length);
                        c.Response.Close();
                    }
                });
                await bks.getAllSites();
                // The list loaded at start-up must survive the failed refresh.
                Assert.Contains("哔哩哔哩直播", bks.sites.Keys);
                string tradeNo;
                Assert.Equal("", bks.createTrade(0.98f, 25, 24.5f, (int)BackendService.PayChannel.WX, false, out tradeNo));
                Assert.False(bks.queryTrade("unknown"));
                await answer;
            }
        }

        [Fact]
        public async Task CheckLogin_UnknownSession_LogsOut()
        {
            BackendService bks = Login();
            bks.usr.sessionID = "unknown";
            await bks.checkLogin();
            Assert.False(bks.isLogin());
        }

        [Fact]
        public async Task Listener_SavesBilibiliAddressAndCode()
        {
            BackendService bks = Login();
            string addr = "rtmp://live-push.bilivideo.com/live-bvc/";
            string code = "?streamname=live_1&key=abc";
            Assert.Equal("success", PostToListener("addr=" + Uri.EscapeDataString(addr) + "&code=" + Uri.EscapeDataString(code)));
            // Clearing sites first means the values can only come back from the server profile,
            // which proves the listener passed them on.
            bks.sites.Clear();
            await bks.getUsrProfile(false);
            Assert.Equal(addr, bks.sites["哔哩哔哩直播"].LiveServer);
            Assert.Equal(code, bks.sites["哔哩哔哩直播"].LiveCode);

            // Without a code the listener answers 404.
            WebException ex = Assert.Throws<WebException>(() => PostToListener("addr=" + Uri.EscapeDataString(addr)));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
            // a web page's post carries its own origin and is refused; the extension's is taken
            ex = Assert.Throws<WebException>(() => PostToListener("addr=rtmp%3A%2F%2Fother%2F&code=x", "https://page.example"));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)ex.Response).StatusCode);
            Assert.Equal("success", PostToListener("addr=" + Uri.EscapeDataString(addr) + "&code=c2", "chrome-extension://ffncmmojkoefikplldmnhnogbakllmhg"));
            bks.sites.Clear();
            await bks.getUsrProfile(false);
            Assert.Equal(addr, bks.sites["哔哩哔哩直播"].LiveServer);
            Assert.Equal("c2", bks.sites["哔哩哔哩直播"].LiveCode);
            using (WebClient wc = new WebClient())
            {
                // A GET carries no form, and the test expects an empty body back.
                Assert.Equal("", wc.DownloadString("http://localhost:5959/"));
            }
        }

        [Fact]
        public async Task Job_StartedReportedStopped_RefusedWithoutCode()
        {
            BackendService bks = Login();
            await bks.updateSite("哔哩哔哩直播", "rtmp://live.example/", "code1");
            await bks.createJob(new Dictionary<string, bool> { { "哔哩哔哩直播", true } });
            await bks.getJobStatus();
            Assert.NotEqual(1, bks.JobStatus);
            Assert.Contains("直播已开始: 哔哩哔哩直播", messages);
            await bks.closeJob();
            await bks.getJobStatus();
            Assert.Equal(1, bks.JobStatus);

            await bks.createJob(new Dictionary<string, bool> { { "斗鱼直播", true } });
            Assert.Contains("斗鱼直播 没有推流地址或推流码", messages);
            await bks.getJobStatus();
            Assert.Equal(1, bks.JobStatus);
        }

        [Fact]
        public async Task Trade_UnpaidUntilPaid_AddsLiveTimeAndUpgrades()
        {
            BackendService bks = Login();
            string wxTradeNo, paypalTradeNo;
            // In both calls the third argument is the second times the first: 25 × 0.98 = 24.5 and
            // 30 × 0.98 = 29.4.
            Assert.StartsWith("data:image/png;base64,", bks.createTrade(0.98f, 25, 24.5f, (int)BackendService.PayChannel.WX, false, out wxTradeNo));
            string link = bks.createTrade(0.98f, 30, 29.4f, (int)BackendService.PayChannel.PAYPAL, true, out paypalTradeNo);
            Assert.Contains(paypalTradeNo, link);
            Assert.False(bks.queryTrade(paypalTradeNo));

            float before = bks.usr.leftLiveTime;
            server.MarkPaid(paypalTradeNo);
            Assert.True(bks.queryTrade(paypalTradeNo));
            Assert.False(bks.queryTrade(wxTradeNo));
            await bks.getUsrProfile(false);
            // The 30 is taken as minutes: MarkPaid adds 30 × 60 = 1800 seconds to the remaining
            // time.
            Assert.Equal(before + 30 * 60, bks.usr.leftLiveTime);
            // The trade accepted the upgrade, so MarkPaid moves a new user from VIP 0 to 1.
            Assert.Equal(1, bks.usr.userTpye);
        }
    }
}
