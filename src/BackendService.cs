/*
 * Client-side service for a live-stream push account. It keeps the signed-in user, the site map
 * and built-in recharge tables, and talks to a REST backend with one POST per operation. Calls
 * other than the QR login pair and getAllSites put usr.userID in the path and usr.sessionID in a
 * sessionid header, so a session must exist first: either from QRLogin followed by CheckQRLogin,
 * or read back from the saved file by loadConfigFromCookie2 during construction. A localhost HTTP
 * listener takes a server address and code from a browser extension and forwards them through
 * updateSite. Results reach the UI only through the updateUI and showSnacBar delegates, and the
 * REST methods catch and discard every exception.
 */
using MaterialDesignThemes.Wpf;
using RestSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using brabevel.utils;
using System.Windows.Input;
using System.Web;
using System.IO;

namespace brabevel
{
    /// <summary>
    /// Account state of the signed-in user. The constructor sets the strings to empty rather than
    /// null because isLogin and checkLogin read their Length directly; isNew stays 0 until a saved
    /// value is loaded.
    /// </summary>
    public class WXUser
    {
        public String userID;
        public String phone;
        public String sessionID;
        /// <summary>
        /// Tier number taken from the profile's VIP field; saved and restored under the key spelled
        /// userTpye.
        /// </summary>
        public int userTpye;   
        public float leftLiveTime;
        public int totalLiveTime; //总共开启直播分钟数
        public String dlSvr;  //推流地址
        public String dlPushCode;  //用户专用，防止别人盗流
        public int isNew;
        public WXUser()
        {
            this.userID = "";
            this.phone = "";
            this.sessionID = "";
            this.userTpye = 0;
            this.leftLiveTime = 0;
            this.totalLiveTime = 0;
            this.dlSvr = "";
            this.dlPushCode = "";
        }
    }
    /// <summary>
    /// Slider bounds for one recharge tier; genInitData fills all three fields.
    /// </summary>
    public class Charge_Slider
    {

        public int count; //slider number
        public int max;
        public int min;   //start position of slider
    }
    /// <summary>
    /// One reward step: a purchase amount paired with its multiplier. genInitData adds each tier's
    /// steps in ascending buyCount with a rising rate.
    /// </summary>
    public class Charge_Rewards
    {
        public int buyCount;
        public double rate; //倍数
    }
    /// <summary>
    /// Recharge settings for one tier, stored in chargeCfgs under the keys 0, 1 and 2. genInitData
    /// never sets userType or the U2VIP, U2SVIP and D2VIP fields, so userType stays 0 and the
    /// others keep their initializer values.
    /// </summary>
    public class ChargeConf
    {
       
        public int userType;
        public String userTypeLable;
        public double Price;
        public Charge_Slider Slider;
        public List<Charge_Rewards> rewards;
        public int U2VIP = 100;
        public int U2SVIP = 300;
        public int D2VIP = 50;
    
    }
    public class BackendService
    {

        #region FIELDS
        /// <summary>
        /// Fallback base address, used only when the ServerDomain app setting is missing (the ?? in
        /// the constructor).
        /// </summary>
        private String ServerDomain = "https://api.livepush.example/";
        public WXUser usr = new WXUser();
        /// <summary>
        /// Site name to LiveSite. It is replaced wholesale, not merged, by getAllSites and by
        /// getUsrProfile (the user's selected sites), so whichever ran last decides which keys
        /// updateSite and createJob can find.
        /// </summary>
        public Dictionary<string, LiveSite> sites = new Dictionary<string, LiveSite>();
        public delegate void UpdateUIFunc();
        public delegate void ShowSnacBar(string msg);
        /// <summary>
        /// Both are assigned by the UI. updateUI is null-checked before every call; showSnacBar is
        /// invoked without a check wherever a server message arrives.
        /// </summary>
        public UpdateUIFunc updateUI;
        public ShowSnacBar showSnacBar;
        /// <summary>
        /// The numeric value is sent as Channel; PAYPAL (3) makes createTrade return TradeInfo
        /// instead of a QR image.
        /// </summary>
        public enum PayChannel { WX = 1, ALI = 2, PAYPAL = 3 }

        private RestClient client;
        /// <summary>
        /// File name of the key=value session store under the roaming ApplicationData folder's
        /// brabevel subfolder, written by saveConfigToCookie2 and read by loadConfigFromCookie2.
        /// </summary>
        private string cfgFile = "brabevel.cfg";
        /// <summary>
        /// Tier tables built once in genInitData and never changed afterwards by this class.
        /// </summary>
        public Dictionary<int, ChargeConf> chargeCfgs = new Dictionary<int, ChargeConf>();
        /// <summary>
        /// Last known job status. Starts at 1, is set back to 1 when createJob gets Result 1, and
        /// otherwise is copied from getJobStatus.
        /// </summary>
        public int JobStatus = 1;
        /// <summary>
        /// Both are set by a successful QRLogin; CheckQRLogin sends QRLoginCode back to poll that
        /// same login, and QRLoginImg holds the image text the server returned.
        /// </summary>
        public string QRLoginImg = "";
        public string  QRLoginCode = "";
        /// <summary>
        /// Static, so it is shared by every instance; globals.bks creates the one instance the App
        /// uses.
        /// </summary>
        static HttpListener httpobj;
        /// <summary>
        /// HandleRequest lets through only requests whose Origin header equals this value or that
        /// carry no Origin header at all.
        /// </summary>
        const string ExtensionOrigin = "chrome-extension://ffncmmojkoefikplldmnhnogbakllmhg"; //浏览器插件
        #endregion
        /// <summary>
        /// Order matters: genInitData, which also reads the saved session file, runs before the
        /// listener starts, so a request that arrives at once already sees the restored login
        /// state. A single BeginGetContext starts accepting on localhost port 5959, and
        /// ListenerCallback re-arms it for every later request.
        /// </summary>
        public BackendService()
        {
            client = new RestClient(ConfigurationManager.AppSettings["ServerDomain"] ?? ServerDomain);
            genInitData();
            httpobj = new HttpListener();
            httpobj.Prefixes.Add("http://localhost:5959/");
            httpobj.Start();
            httpobj.BeginGetContext(ListenerCallback, null);
        }
         /// <summary>
         /// Handles one incoming request on a worker thread. BeginGetContext is re-armed before
         /// EndGetContext so the next request can be accepted while this one is processed; without
         /// that call the listener would stop after its first request. POSTs go to HandleRequest,
         /// which also sets the status; other methods get an empty body with the default 200. Write
         /// errors are discarded, and disposing the output stream ends the response.
         /// </summary>
         private void ListenerCallback(IAsyncResult ar)
        {
            httpobj.BeginGetContext(ListenerCallback, null);
            HttpListenerContext context = httpobj.EndGetContext(ar);
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            context.Response.ContentType = "text/plain;charset=UTF-8";//告诉客户端返回的ContentType类型为纯文本格式，编码为UTF-8
            context.Response.AddHeader("Content-type", "text/plain");//添加响应头信息
            context.Response.ContentEncoding = Encoding.UTF8;

            string responseString = null;
            if (request.HttpMethod == "POST" && request.InputStream != null)
            {
                // 客户端发起POST请求，并且发送相关请求内容。
                // 在本例子中，我们从request中解析客户端发送过来的请求内容，然后返回自定义的响应信息。
                responseString = HandleRequest(request, response);

            }
            else
            {
                // 其它的请求，比如客户端发起GET或HEAD请求，那么我们返回一个空响应。
                responseString = "";
            }

            // 将文本响应信息转换成字节，并使用context.Response发送至客户端。
            byte[] b = Encoding.UTF8.GetBytes(responseString);
            try
            {
                using (Stream outputStream = response.OutputStream)
                {
                    outputStream.Write(b, 0, b.Length);
                }
            }
            catch (Exception e)
            {
            }
        }

        
        /// <summary>
        /// Expects a URL-encoded body of the form addr=...&amp;code=..., matched by position (first
        /// piece is the address, second the code), not by key. A request with a foreign Origin gets
        /// 403 before the body is read. When logged in and both pieces are non-empty, they go to
        /// updateSite for one fixed site key; every other case that does not throw still answers
        /// 200 "success".
        /// </summary>
        private string HandleRequest(HttpListenerRequest request, HttpListenerResponse response)
        {
            string origin = request.Headers["Origin"];
            if (origin != null && origin != ExtensionOrigin)
            {
                // 网页发来的请求带着网页的来源，只接受插件的
                response.StatusCode = 403;
                return "fail of origin";
            }

            try
            {
                List<byte> readlist = new List<byte>();
                byte[] readbuffer = new byte[2048];
                int readlen = 0;
                int readTotallen = 0;
                // Reads until Read returns 0, so the whole body is collected however it arrives in
                // chunks; readTotallen always equals readlist.Count.
                do
                {
                    readlen = request.InputStream.Read(readbuffer, 0, readbuffer.Length);
                    readTotallen += readlen;
                    readlist.AddRange(readbuffer.Take(readlen));
                } while (readlen != 0);
                string data = Encoding.UTF8.GetString(readlist.ToArray(), 0, readTotallen);
                String[]  jobstr = data.Split('&');

                if (jobstr == null || jobstr.Length == 0  )
                {
                    return "";
                }

                // isLogin is tested first, so without a session the body is ignored and jobstr[1]
                // is never read. When logged in, a body with no '&' makes jobstr[1] throw, and the
                // catch below answers 404.
                if (isLogin () && jobstr[0].Length > 0 && jobstr[1].Length > 0)
                {
                    // Fixed dictionary key for the target site; updateSite returns without a
                    // request if sites has no entry under it.
                    String site = "哔哩哔哩直播";
                    // Decoding happens per piece after splitting on '&', so an encoded %26 stays
                    // inside its value. Replace strips "addr=" wherever it occurs, not only at the
                    // start. Example: "addr=a%2Fb&code=k1" gives addr "a/b" and code "k1".
                    string addr = HttpUtility.UrlDecode(jobstr[0], Encoding.UTF8).Replace("addr=", "");
                    string code = HttpUtility.UrlDecode(jobstr[1], Encoding.UTF8).Replace("code=", "");
                    // updateSite contains no await, so it runs to its end, including its POST,
                    // before this method answers the extension.
                    this.updateSite(site, addr, code);


                }

            }
            catch (Exception e)
            {
                response.StatusDescription = "404";

                response.StatusCode = 404;
                return "fail of exceptiopn";
            }
            // Reached on every path that did not throw, including bodies ignored because there is
            // no session or a piece is empty.
            response.StatusDescription = "200";

            response.StatusCode = 200;

            return "success";
        }

        /// <summary>
        /// Fills chargeCfgs with three tiers, each with a price, slider bounds and a reward list,
        /// then restores the saved session. It always returns true and is called from the
        /// constructor.
        /// </summary>
        public bool genInitData()
        {
            ChargeConf c1 = new ChargeConf();
            c1.Price = 0.98;
            c1.Slider = new Charge_Slider();
            c1.Slider.count = 25;
            c1.Slider.max = 500;
            c1.Slider.min = 5;
            c1.userTypeLable = "普通";

            c1.rewards = new List<Charge_Rewards>();
            Charge_Rewards rw1_0 = new Charge_Rewards();
            rw1_0.buyCount = 30;
            rw1_0.rate = 1.1;
            c1.rewards.Add(rw1_0);
            Charge_Rewards rw1_1 = new Charge_Rewards();
            rw1_1.buyCount = 55;
            rw1_1.rate = 1.15;
            c1.rewards.Add(rw1_1);
            Charge_Rewards rw1_2 = new Charge_Rewards();
            rw1_2.buyCount = 100;
            rw1_2.rate = 1.2;
            c1.rewards.Add(rw1_2);
            Charge_Rewards rw1_3 = new Charge_Rewards();
            rw1_3.buyCount = 200;
            rw1_3.rate = 1.25;
            c1.rewards.Add(rw1_3);
            Charge_Rewards rw1_4 = new Charge_Rewards();
            rw1_4.buyCount = 250;
            rw1_4.rate = 1.3;
            c1.rewards.Add(rw1_4);
            Charge_Rewards rw1_5 = new Charge_Rewards();
            rw1_5.buyCount = 300;
            rw1_5.rate = 1.35;
            c1.rewards.Add(rw1_5);
            Charge_Rewards rw1_6 = new Charge_Rewards();
            rw1_6.buyCount = 350;
            rw1_6.rate = 1.4;
            c1.rewards.Add(rw1_6);
            Charge_Rewards rw1_7 = new Charge_Rewards();
            rw1_7.buyCount = 400;
            rw1_7.rate = 1.45;
            c1.rewards.Add(rw1_7);
            Charge_Rewards rw1_8 = new Charge_Rewards();
            rw1_8.buyCount = 450;
            rw1_8.rate = 1.5;
            c1.rewards.Add(rw1_8);
            // Tier 0: price 0.98, slider min 5, max 500, count 25, and nine rewards from 30 at 1.1
            // up to 450 at 1.5. Dictionary.Add throws on a repeated key, so this method can run
            // only once per instance.
            chargeCfgs.Add(0, c1);

            ChargeConf c2 = new ChargeConf();
            c2.Price = 1.98;
            c2.Slider = new Charge_Slider();
            c2.Slider.count = 15;
            c2.Slider.max = 300;
            c2.Slider.min = 5;
            c2.userTypeLable = "VIP";

            c2.rewards = new List<Charge_Rewards>();
            Charge_Rewards rw2_0 = new Charge_Rewards();
            rw2_0.buyCount = 20;
            rw2_0.rate = 1.1;
            c2.rewards.Add(rw2_0);
            Charge_Rewards rw2_1 = new Charge_Rewards();
            rw2_1.buyCount = 35;
            rw2_1.rate = 1.15;
            c2.rewards.Add(rw2_1);
            Charge_Rewards rw2_2 = new Charge_Rewards();
            rw2_2.buyCount = 50;
            rw2_2.rate = 1.2;
            c2.rewards.Add(rw2_2);
            Charge_Rewards rw2_3 = new Charge_Rewards();
            rw2_3.buyCount = 150;
            rw2_3.rate = 1.4;
            c2.rewards.Add(rw2_3);
            Charge_Rewards rw2_4 = new Charge_Rewards();
            rw2_4.buyCount = 200;
            rw2_4.rate = 1.5;
            c2.rewards.Add(rw2_4);
            Charge_Rewards rw2_5 = new Charge_Rewards();
            rw2_5.buyCount = 250;
            rw2_5.rate = 1.7;
            c2.rewards.Add(rw2_5);
            Charge_Rewards rw2_6 = new Charge_Rewards();
            rw2_6.buyCount = 300;
            rw2_6.rate = 1.9;
            c2.rewards.Add(rw2_6);
            // Tier 1: price 1.98, slider 5 to 300 with count 15, and seven rewards from 20 at 1.1
            // up to 300 at 1.9.
            chargeCfgs.Add(1, c2);

            ChargeConf c3 = new ChargeConf();
            c3.Price = 4.98;
            c3.Slider = new Charge_Slider();
            c3.Slider.count = 25;
            c3.Slider.max = 300;
            c3.Slider.min = 5;
            c3.userTypeLable = "SVIP";

            c3.rewards = new List<Charge_Rewards>();
            Charge_Rewards rw3_0 = new Charge_Rewards();
            rw3_0.buyCount = 20;
            rw3_0.rate = 1.2;
            c3.rewards.Add(rw3_0);
            Charge_Rewards rw3_1 = new Charge_Rewards();
            rw3_1.buyCount = 95;
            rw3_1.rate = 1.3;
            c3.rewards.Add(rw3_1);
            Charge_Rewards rw3_2 = new Charge_Rewards();
            rw3_2.buyCount = 145;
            rw3_2.rate = 1.4;
            c3.rewards.Add(rw3_2);
            Charge_Rewards rw3_3 = new Charge_Rewards();
            rw3_3.buyCount = 200;
            rw3_3.rate = 1.6;
            c3.rewards.Add(rw3_3);
            Charge_Rewards rw3_4 = new Charge_Rewards();
            rw3_4.buyCount = 250;
            rw3_4.rate = 1.8;
            c3.rewards.Add(rw3_4);
            Charge_Rewards rw3_5 = new Charge_Rewards();
            rw3_5.buyCount = 300;
            rw3_5.rate = 2.2;
            c3.rewards.Add(rw3_5);
            // Tier 2: price 4.98, slider 5 to 300 with count 25, and six rewards from 20 at 1.2 up
            // to 300 at 2.2.
            chargeCfgs.Add(2, c3);
            // Runs inside the constructor, when updateUI has not been assigned yet, so the refresh
            // at the end of that load is skipped.
            loadConfigFromCookie2();

            return true;    

        }
        /// <summary>
        /// Local check only: a session counts when both sessionID and userID are non-empty.
        /// checkLogin is the method that clears sessionID when the server rejects it.
        /// </summary>
        public bool isLogin()
        {
            if (usr.sessionID.Length == 0 || usr.userID.Length == 0)
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Validates the stored session by posting to the JobStatus endpoint. Without a local
        /// session it returns at once. It contains no await, so the returned task is already
        /// complete when the caller gets it.
        /// </summary>
        public async Task checkLogin()
        {
            if (usr.sessionID.Length == 0 || usr.userID.Length == 0)
            {
                return ;
            }

            rest_JobStatus_Req rest_jobstatus_req = new rest_JobStatus_Req();
            try
            {
                rest_jobstatus_req.UserID = usr.userID;
                var request = new RestRequest("users/JobStatus/" + usr.userID);
                request.AddJsonBody(rest_jobstatus_req);
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response = client.Post(request);
                // Only the status code is checked and the body is never read; a non-200 reply
                // clears sessionID so isLogin turns false, while an exception leaves the session
                // as it was.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    usr.sessionID = "";
                }
                
        
            }
            catch (Exception e)
            {
            }
            
            
        }

        /// <summary>
        /// Starts a QR login by sending Cmd 0 with a fresh random code. On a reply whose Result is
        /// not 1 it stores QRCode and QRImage and returns true; Result 1, a null reply or any
        /// exception returns false.
        /// </summary>
        public bool QRLogin()
        {
            rest_QRLogin_Req rest_req = new rest_QRLogin_Req();
            rest_QRLogin_Res rest_res = new rest_QRLogin_Res();
            try
            {
                byte[] rnd = new byte[4];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(rnd);
                }
                rest_req.Cmd = 0;
                // Four random bytes read as a uint, reduced mod 8999 and offset by 1000, give a
                // code from 1000 to 9998; for example 20000 % 8999 = 2002, giving "3002".
                rest_req.Code = (1000 + (int)(BitConverter.ToUInt32(rnd, 0) % 8999)).ToString();
                
                var request = new RestRequest("users/QRLogin/");
                request.AddJsonBody(JsonConvert.SerializeObject(rest_req));
                var response = client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_QRLogin_Res>(response.Content);
                if (rest_res != null)
                {
                    // The server's message is shown before Result is checked, so it appears on
                    // both success and failure.
                    if (rest_res.Message.Length > 0)
                    {
                        
                        showSnacBar.Invoke(rest_res.Message);
                    }
                    if (rest_res.Result == 1)
                    {
                        return false;
                    }
                    QRLoginCode = rest_res.QRCode;
                    QRLoginImg = rest_res.QRImage;
                    return true;
                }
            }

            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Polls the login that QRLogin started, so it needs QRLogin to have succeeded first: it
        /// sends Cmd 1 with the stored QRLoginCode. Result 1, a null reply or an exception returns
        /// false.
        /// </summary>
        public bool CheckQRLogin()
        {
            rest_QRLogin_Req rest_req = new rest_QRLogin_Req();
            rest_QRLogin_Res rest_res = new rest_QRLogin_Res();
            try
            {
                rest_req.Cmd = 1;
                rest_req.Code = QRLoginCode;

                var request = new RestRequest("users/QRLogin/");
                request.AddJsonBody(JsonConvert.SerializeObject(rest_req));
                
                var response = client.Post(request);
                 
                rest_res = JsonConvert.DeserializeObject<rest_QRLogin_Res>(response.Content);
                if (rest_res != null)
                {
                    if (rest_res.Message.Length > 0)
                    {
                        
                        showSnacBar.Invoke(rest_res.Message);
                    }
                    if (rest_res.Result == 1)
                    {
                        return false;
                    }
                    // The reply's SessionID and UID become the new session; getUsrProfile(true)
                    // then loads the profile and writes the session file. That call has no await,
                    // so it finishes before true is returned.
                    usr.sessionID = rest_res.SessionID;
                    usr.userID = rest_res.UID;
                    getUsrProfile(true);
                    return true;
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Creates a job for the named sites. Only the dictionary keys are used; the bool values
        /// play no part. Result 1 sets JobStatus to 1 and refreshes the UI; any other Result only
        /// shows the server message.
        /// </summary>
        public async Task createJob(Dictionary<string, bool> sitenames)
        {
            rest_WXCreateJob_Req rest_req = new rest_WXCreateJob_Req();
            rest_WXCreateJob_Res rest_res = new rest_WXCreateJob_Res();

            try
            {
                rest_req.UserID = this.usr.userID;

                var request = new RestRequest("users/WXCreateJob/" + usr.userID);

                request.AddHeader("sessionid", usr.sessionID);
                rest_req.Sites = new Dictionary<string, LiveSite>();
                foreach (KeyValuePair<string, bool> item in sitenames)
                {
                    // Each key is looked up in sites; a key missing there throws, and the catch
                    // drops the whole request.
                    rest_req.Sites.Add(item.Key, sites[item.Key]);
                }
                request.AddJsonBody(JsonConvert.SerializeObject(rest_req));

                var response = client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_WXCreateJob_Res>(response.Content);
                if (rest_res != null)
                {
                    if (rest_res.Message.Length > 0)
                    {
                        showSnacBar.Invoke(rest_res.Message);
                    }
                    if (rest_res.Result == 1)
                    {
                        JobStatus = 1;
                        if (updateUI != null)
                        {
                            updateUI.Invoke();
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Posts a close request and only displays the server message. JobStatus is not changed
        /// here, so the UI sees the job close through a later getJobStatus.
        /// </summary>
        public async Task closeJob()
        {
            rest_CloseJob_Req rest_req = new rest_CloseJob_Req();
            rest_CloseJob_Res rest_res = new rest_CloseJob_Res();
            try
            {
                rest_req.UserID = usr.userID;
                var request = new RestRequest("users/CloseJob/" + usr.userID);
                request.AddJsonBody(rest_req);
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response = client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_CloseJob_Res>(response.Content);
                if ((rest_res != null))
                {
                    if (rest_res.Message.Length > 0)
                    {
                        showSnacBar.Invoke(rest_res.Message);
                    }

                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Writes svr and livecode into the shared LiveSite object before posting, so the local
        /// change stays even if the request fails. An unknown site returns without any request.
        /// </summary>
        public async Task updateSite( String site, String svr, String livecode)
        {
            rest_SelectedSites_Req rest_req = new rest_SelectedSites_Req();
            rest_SelectedSite_Res rest_res = new rest_SelectedSite_Res();

            try
            {
                if(sites.ContainsKey(site) == false)
                {
                    return;
                }
                LiveSite live = sites[site];
                live.LiveServer = svr;
                live.LiveCode = livecode;

                rest_req.UserID = usr.userID;
                rest_req.Command = 1;
                rest_req.Sites = new Dictionary<string, LiveSite>();
                // Keyed by live.Site, the object's own name, rather than by the site argument used
                // for the lookup above.
                rest_req.Sites.Add(live.Site, live);

                var request = new RestRequest("users/SelectedSites/" + usr.userID);
                request.AddJsonBody(JsonConvert.SerializeObject(rest_req));
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response =  client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_SelectedSite_Res>(response.Content);
                if ((rest_res != null))
                {
                    if (rest_res.Message.Length > 0 )
                    { 
                        showSnacBar.Invoke(rest_res.Message); 
                        return;
                    }
                   
                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Loads the account profile. Only Result 0 changes anything; any other Result, a null
        /// reply or an exception leaves usr and sites as they were.
        /// </summary>
        public async Task getUsrProfile(bool SaveCookie)
        {
            rest_UserProfile_Req rest_req = new rest_UserProfile_Req();
            rest_UserProfile_Res rest_res = new rest_UserProfile_Res();

            try
            {
                rest_req.UserID = usr.userID;
                var request = new RestRequest("users/UserProfile/" + usr.userID);

                request.AddJsonBody(rest_req);
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response = client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_UserProfile_Res>(response.Content);

                // On success it copies remaining time, tier and push server/code into usr,
                // replaces sites with the user's selected sites, shows each user message,
                // refreshes the UI, and saves the session file last when SaveCookie is true.
                if (rest_res != null && rest_res.Result == 0)
                {
                    usr.leftLiveTime = rest_res.LeftLiveTime;
                    usr.userTpye = rest_res.VIP;
                    usr.dlSvr = rest_res.PushServer;
                    usr.dlPushCode = rest_res.PushCode;
                    sites = rest_res.SelectedSites;
                    if (rest_res.UserMessages != null)
                    {
                        foreach (var msg in rest_res.UserMessages)
                        {
                            showSnacBar.Invoke(msg);
                        } 
                    }
                    if (updateUI != null )
                    {
                        updateUI.Invoke();
                    }
                    if (SaveCookie)
                    {
                        saveConfigToCookie2();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Fetches the job state. On Result 0 it shows every job message on each call, but calls
        /// updateUI only when the status number changes.
        /// </summary>
        public async Task getJobStatus()
        {
            rest_JobStatus_Req rest_req = new rest_JobStatus_Req();
            rest_JobStatus_Res rest_res = new rest_JobStatus_Res();

            try
            {
                rest_req.UserID = usr.userID;
                var request = new RestRequest("users/JobStatus/" + usr.userID);

                request.AddJsonBody(rest_req);
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response = client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_JobStatus_Res>(response.Content);

                if (rest_res != null && rest_res.Result == 0)
                {
                    if (rest_res.JobMessages != null)
                    {
                        foreach (var msg in rest_res.JobMessages)
                        {
                            showSnacBar.Invoke(msg);
                        }
                    }
                    // Example: stored 1 and reply 2 stores 2 and refreshes the UI; a second reply
                    // of 2 changes nothing.
                    if (this.JobStatus != rest_res.JobStatus)
                    {
                        this.JobStatus = rest_res.JobStatus;
                        if (updateUI != null)
                        {
                            updateUI.Invoke();
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Sends no sessionid header. App calls it at startup, when userID is empty unless the
        /// saved file supplied one.
        /// </summary>
        public async Task getAllSites()
        {
            rest_GetAllSites_Req rest_req = new rest_GetAllSites_Req();
            rest_GetAllSites_Res rest_res = new rest_GetAllSites_Res();

            try
            {
                rest_req.UserID = usr.userID;
                var request = new RestRequest("users/GetAllSites/" + usr.userID);

                request.AddJsonBody(rest_req);
                var response =  client.Post(request);

                rest_res = JsonConvert.DeserializeObject<rest_GetAllSites_Res>(response.Content);
               
                if (rest_res != null && rest_res.Result == 0)
                {
                    // Replaces the whole map, discarding any selected-site data that getUsrProfile
                    // stored.
                    sites = rest_res.SiteList;

                    if (updateUI != null)
                    {
                        updateUI.Invoke();
                    }

                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Asks the backend to create a payment order and returns the text the UI shows for paying.
        /// OutTradeNo is set from the reply and is what queryTrade later needs.
        /// </summary>
        public string createTrade( float Price, int LiveTime, float Total,  int Channel, Boolean AcceptUpgrade, out string OutTradeNo)
        {
            rest_CreateTrade_Req rest_req = new rest_CreateTrade_Req();
            rest_CreateTrade_Res rest_res = new rest_CreateTrade_Res();

            OutTradeNo = "";
            try
            {
                rest_req.UserID = this.usr.userID;
                rest_req.Price = Price;
                rest_req.LiveTime = LiveTime;
                rest_req.Total = Total;
                rest_req.Channel = Channel;
                rest_req.AcceptUpgrade = AcceptUpgrade;

                var request = new RestRequest("users/CreateTrade/" + usr.userID);
                request.AddJsonBody(rest_req);
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response = client.Post(request);
                // A non-200 reply returns an empty string and leaves OutTradeNo empty, as does a
                // null reply or any exception.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return "";
                }
                rest_res = JsonConvert.DeserializeObject<rest_CreateTrade_Res>(response.Content);

                if (rest_res != null)
                {
                    OutTradeNo = rest_res.OutTradeNo;
                    // PAYPAL (3) returns TradeInfo; every other channel value returns QRImage.
                    if ( Channel == (int)PayChannel.PAYPAL)
                    {
                        return rest_res.TradeInfo;
                    }
                    return rest_res.QRImage;
                }
            }
            catch (Exception e)
            {
            }
            return "";
        }


        /// <summary>
        /// Returns true only when the reply is 200, Result is 0 and TradeStatus is 1; every other
        /// outcome, including exceptions, returns false.
        /// </summary>
        public bool queryTrade(string OutTradeNo)
        {
            rest_QueryTrade_Req rest_req = new rest_QueryTrade_Req();
            rest_QueryTrade_Res rest_res = new rest_QueryTrade_Res();
            try
            {
                rest_req.UserID = this.usr.userID;
                rest_req.OutTradeNo = OutTradeNo;


                var request = new RestRequest("users/QueryTrade/" + usr.userID);
                request.AddJsonBody(rest_req);
                request.AddHeader("sessionid", usr.sessionID); //!!注意请求头没有这个会造成终止异常
                var response =  client.Post(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false ;
                }
                rest_res = JsonConvert.DeserializeObject<rest_QueryTrade_Res>(response.Content);

                if (rest_res != null && rest_res.Result == 0 && rest_res.TradeStatus == 1)
                {
                    return true;
                }
                
            }
            catch (Exception e)
            {
            }
            return false;
        }

       public async Task getChargeCfg()
        {
        }

        /// <summary>
        /// Reads the session from the application's appSettings rather than the data file. Fields
        /// assigned before a failing parse keep their new values.
        /// </summary>
        public void loadConfigFromCookie()
        {
            if (usr == null)
            {
                usr = new WXUser();
            }
            try
            {
                usr.userID = System.Configuration.ConfigurationManager.AppSettings["userID"];
                usr.phone = System.Configuration.ConfigurationManager.AppSettings["phone"];
                usr.sessionID = System.Configuration.ConfigurationManager.AppSettings["sessionID"];
                // int.Parse throws on a missing or non-numeric value; only Win32Exception is
                // caught, so that exception leaves the method.
                usr.userTpye = int.Parse(System.Configuration.ConfigurationManager.AppSettings["userTpye"]);

                usr.isNew = int.Parse(System.Configuration.ConfigurationManager.AppSettings["isNew"]);
                if (updateUI != null)
                {
                    updateUI.Invoke();
                }

            }
            catch (System.ComponentModel.Win32Exception e)
            {
            }
        }

        /// <summary>
        /// Parses the file written by saveConfigToCookie2: entries split on ';', each split at its
        /// first '='. Keys are trimmed, values are not, and unknown keys or pieces without '=' are
        /// skipped. Example: "userID=u1;isNew=1" sets userID "u1" and isNew 1. A missing file
        /// returns quietly; only Win32Exception is caught, so a bad number or a read error
        /// propagates.
        /// </summary>
        public void loadConfigFromCookie2()
        {
            if (usr == null)
            {
                usr = new WXUser();
            }
            try
            {
                // The same path expression appears in saveConfigToCookie2; the two must stay
                // identical for a saved session to be found.
                String dataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\" +  "brabevel\\";
                if (File.Exists(dataFilePath + cfgFile) == false)
                {
                    return;
                }
                var lines = File.ReadAllText(dataFilePath + cfgFile).Split(';');
                foreach (var line in lines)
                {
                    // Splitting at the first '=' keeps any later '=' in the value; for example
                    // "x=a=b" gives key "x" and value "a=b".
                    int index = line.IndexOf('=');
                    if (index < 0)
                    {
                        continue;
                    }
                    var key = line.Substring(0, index).Trim();
                    var value = line.Substring(index + 1, line.Length - index - 1);
                    switch (key)
                    {
                        case "userID":
                            usr.userID = value;
                            break;
                        case "phone":
                            usr.phone = value;
                            break;
                        case "sessionID":
                            usr.sessionID = value;
                            break;
                        case "userTpye":
                            usr.userTpye = int.Parse(value);
                            break;
                        case "isNew":
                            usr.isNew = int.Parse(value);
                            break;

                    }
                }
                if (updateUI != null)
                {
                    updateUI.Invoke();
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
            }
        }
        /// <summary>
        /// Overwrites five keys in the executable's config file. The settings indexer returns null
        /// for a key that is absent, so each key must already exist there. Any exception is
        /// discarded, and the method returns true unless usr is null.
        /// </summary>
        public bool saveConfigToCookie()
        {
            if (usr == null)
            {
                return false;
            }
            try
            {
                System.Configuration.Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                cfa.AppSettings.Settings["userID"].Value = usr.userID;
                cfa.AppSettings.Settings["phone"].Value = usr.phone;
                cfa.AppSettings.Settings["sessionID"].Value = usr.sessionID;
                cfa.AppSettings.Settings["userTpye"].Value = usr.userTpye.ToString();
                cfa.AppSettings.Settings["isNew"].Value = usr.isNew.ToString();

                cfa.Save(ConfigurationSaveMode.Full);
            }
            catch (Exception e)
            {
            }
            return true;
        }


        /// <summary>
        /// Writes the session as key=value pairs joined by ';', creating the folder first, and
        /// returns false only when usr is null.
        /// </summary>
        public bool saveConfigToCookie2()
        {
            if (usr == null)
            {
                return false;
            }
            // isNew comes last with no trailing ';'. Values must not contain ';', since
            // loadConfigFromCookie2 splits on it.
            String value = "userID=" + usr.userID + ";" +
                "phone=" + usr.phone + ";" +
                "sessionID=" + usr.sessionID + ";" +
                "userTpye=" + usr.userTpye.ToString() + ";" ;
            value += "isNew=" + usr.isNew.ToString();

            try
            {
                String dataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\" + "brabevel\\";
                Directory.CreateDirectory(dataFilePath);
                File.WriteAllText(dataFilePath + cfgFile, value);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
            }
            return true;
        }

    }
}
