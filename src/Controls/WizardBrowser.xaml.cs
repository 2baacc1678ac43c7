/*
 * Hosts a maximized embedded browser that walks the user to the live-room start page and pulls the
 * stream server address and push code out of their logged-in session. Each finished navigation
 * lands in MyIE_Navigated. It either prompts for login, redirects to the start-live page, or runs
 * the JavaScript in getAddrCodeJs inside that page. A result of the form address|code is split
 * into rtmpSvr and pushCode and saved through the shared globals.bks service under
 * bilibil_sitename. A one-second DispatcherTimer then counts down on msgwin and closes the window,
 * and closing stops the timer and calls bks.getUsrProfile(false).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Web;
using System.Net;
using System.Windows.Threading;

namespace brabevel
{
    /// <summary>
    /// WizardBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class WizardBrowser : Window
    {
        /// <summary>
        /// Created in the constructor but started only after credentials have been saved; each Tick
        /// runs timer1secJob.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Same instance as globals.bks, taken in the constructor; it receives updateSite on
        /// success and getUsrProfile(false) on close.
        /// </summary>
        BackendService bks;
        /// <summary>
        /// JavaScript函数：用于获取html页面中的cookie
        /// </summary>
        public String jsGetRtmpSvr = "document.write(document.cookie);";
        public String jsGetPushCode = "return document.cookie;";
        /// <summary>
        /// 直播地址
        /// </summary>
        public String rtmpSvr = "";
        /// <summary>
        /// 推流码
        /// </summary>
        public String pushCode = "";
        /// <summary>
        /// 平台名称。推流地址和码是根据平台名称存放在内容中的。
        /// </summary>
        string bilibil_sitename = "哔哩哔哩直播";
        //整理之后的JavaScript函数：用于获取html页面中的直播间编号以及推流代码，请注意：该函数有跨域限制！不允许跨域调用!
        string getAddrCodeJs = @"
function getRoomId(){
    var xmlhttp = null;
    if (window.XMLHttpRequest){
        xmlhttp=new XMLHttpRequest();
    }else if (window.ActiveXObject){
        xmlhttp=new ActiveXObject('Microsoft.XMLHTTP');
    }
    if (xmlhttp!=null){
        xmlhttp.withCredentials = true;
        var requrl = 'https://api.live.bilibili.com/live_user/v1/UserInfo/live_info';//url可以是相对路径也可以是绝对，get需要将参数放在url里，如果参数有中文先调用encodeURIComponent('username=张三&age=10')编一下码
        xmlhttp.open( 'GET',requrl,false);//第一个参数指明访问方式，第二次参数是目标url，第三个参数是“是否异步”，true表示异步，false表示同步
        xmlhttp.send();
        var info = JSON.parse(xmlhttp.responseText);
        return info.data.roomid;
    }else{
        alert('您的浏览器不支持AJAX！');
    }
};

function getToken() {
    var cookies = document.cookie;
    var list = cookies.split('; ');
         
    for(var i = 0; i < list.length; i++) {
    var arr = list[i].split('=');
    if(arr[0] == 'bili_jct')
        return decodeURIComponent(arr[1]);
    } 
    return '';
}

function getSvrCode(){
    var rootmid = getRoomId();
    var token = getToken();

    var xmlhttp = null;
    if (window.XMLHttpRequest){
        xmlhttp=new XMLHttpRequest();
    }else if (window.ActiveXObject){
        xmlhttp=new ActiveXObject('Microsoft.XMLHTTP');
    }

    var body = 'room_id='+rootmid+'&platform=pc&area_v2=102&csrf_token='+token+'&csrf='+token;

    if (xmlhttp!=null){
        xmlhttp.withCredentials = true;
        var requrl = 'https://api.live.bilibili.com/room/v1/Room/startLive';
        xmlhttp.open( 'POST',requrl,false);
        xmlhttp.setRequestHeader('Content-Type','application/x-www-form-urlencoded; charset=UTF-8')
        xmlhttp.send(body);
        var info = JSON.parse(xmlhttp.responseText);
        return info.data.rtmp.addr+'|'+info.data.rtmp.code;
    }else{
        alert('您的浏览器不支持AJAX！');
    }
};
getSvrCode();
";
        /// <summary>
        /// Countdown value shown by timer1secJob; starts at 10 and is put back to 10 when the
        /// countdown ends.
        /// </summary>
        private int timerCounter = 10;

        /// <summary>
        /// 构造函数
        /// </summary>
        public WizardBrowser()
        {
            InitializeComponent();

            WindowState = WindowState.Maximized;
            bks = globals.bks;
            // The timer is wired up here but left stopped until MyIE_Navigated has stored both
            // values.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += timer1secJob;
        }
        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            // WebBrowser.GoBack throws when there is no earlier history entry, so on the first
            // page the click does nothing.
            if (MyIE.CanGoBack)
            {
                MyIE.GoBack();
            }
        }

        private void MyIE_Navigated(object sender, NavigationEventArgs e)
        {
            // Any exception, such as a script error raised through InvokeScript or a response
            // without the expected data fields, is swallowed, and the window stays where it is.
            try
            {
                var ie = sender as WebBrowser;
                if (e.Uri.AbsoluteUri.Contains("my-room/start-live"))
                {
                    // eval runs the script inside the loaded page, so its synchronous requests
                    // carry the page's login cookies and the bili_jct cookie is read as the CSRF
                    // token. eval returns the value of the final getSvrCode() call, which fetches
                    // the room id, posts to startLive and returns addr|code.
                    var asx = ie.InvokeScript("eval", new Object[] { getAddrCodeJs });
                    if (asx != null && asx.ToString().Contains('|'))
                    {
                        var tmp = asx.ToString();
                        this.rtmpSvr = tmp.Split('|')[0];
                        this.pushCode = tmp.Split('|')[1];
                    }
                    // Both parts must be non-empty before anything is stored, so a result like
                    // "|abc" saves nothing and the countdown does not start.
                    if (!String.IsNullOrEmpty(rtmpSvr) && !String.IsNullOrEmpty(pushCode))
                    {
                        bks.updateSite(bilibil_sitename, rtmpSvr, pushCode);
                        msgwin.Visibility = System.Windows.Visibility.Visible;
                        timer.Start();
                    }
                }
                else if(e.Uri.AbsoluteUri.Contains("/login"))
                {
                    // A login page only gets a prompt; once the user signs in, the next page that
                    // is neither login nor start-live is redirected below.
                    msgwin.Text = "请登录";
                    msgwin.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Any other page is replaced by the start-live page, whose own Navigated event
                    // then takes the script branch above.
                    MyIE.Source = new Uri("https://link.bilibili.com/p/center/index#/my-room/start-live");
                }

            }
            catch (Exception)
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // If the user closes the window mid-countdown, this stops later ticks from touching
            // msgwin or calling Close again.
            timer.Stop();
            bks.getUsrProfile(false);
        }

        private string getCsrfCode(String cookie)
        {
            foreach(var kv in cookie.Split(';'))
            {
                var idx = kv.IndexOf('=');
                String k = kv.Substring(0, idx).Trim();
                String v = kv.Substring(idx + 1, kv.Length - idx - 1);
                if (k == "bili_jct")
                {
                    return v;
                }
            }
            return "";
        }

        // 每秒执行一次作业
        private void timer1secJob(object sender, EventArgs e)
        {
            // The value is shown before it is decremented: tick 1 shows 10 and leaves 9, tick 11
            // shows 0 and leaves -1, which triggers the close below.
            msgwin.Text = "设置成功请关闭窗口(" + timerCounter.ToString() + ")";
            --timerCounter;
            if (timerCounter == -1)
            {
                // Restores the start value and hides the message before closing; Close raises
                // Window_Closed, which also stops the timer.
                timerCounter = 10;
                msgwin.Visibility = System.Windows.Visibility.Hidden;
                this.Close();
                timer.Stop();
            }
        }

        private async Task getRoomID2(String cookie)
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.UseCookies = false;
            using (var client = new HttpClient(httpClientHandler))
            {
                var baseAddress = new Uri("https://api.live.bilibili.com");
                client.BaseAddress = baseAddress;
                client.DefaultRequestHeaders.Add("Cookie", cookie);

                string url = baseAddress.AbsoluteUri + "live_user/v1/UserInfo/live_info";
                var result = client.GetAsync(url).Result;
                string content = await result.Content.ReadAsStringAsync();
            }
        }

        private async Task getRoomID3(String cookie)
        {
            HttpWebRequest wc = (HttpWebRequest)WebRequest.Create("https://api.live.bilibili.com/live_user/v1/UserInfo/live_info");
            wc.Headers.Set("Cookie",cookie);
            using (var s = wc.GetResponse().GetResponseStream())
            {
                var sr = new StreamReader(s);
                var ss = sr.ReadToEnd();

            }

        }
        private async Task getRoomID(String cookie)
        {
            var httpClientHandler = new HttpClientHandler();
            Uri baseAddress = new Uri("https://api.live.bilibili.com");

            CookieContainer cc = new CookieContainer();
            foreach (var kv in cookie.Split(';'))
            {
                if (!kv.Contains('='))
                {
                    continue;
                }
                String[] pair = kv.Split('=');

                var ck1 = new Cookie(pair[0].Trim(), pair[1].Trim());
                cc.Add(baseAddress, ck1);
            }
            httpClientHandler.CookieContainer = cc;
            using (var client = new HttpClient(httpClientHandler))
            {

                client.BaseAddress = baseAddress;
                var content = new FormUrlEncodedContent(new KeyValuePair<string, string>[1]);
                
                string url = baseAddress.AbsoluteUri + "live_user/v1/UserInfo/live_info";
                var result = client.GetAsync(url).Result;
                String rsl = await result.Content.ReadAsStringAsync();

               
                var cols = rsl.Split(',');

                    foreach(var item in cols)
                {
                    if(item.Contains("roomid"))
                    {
                        break;
                    }

                }
            }
        }

        private async Task getSvrAndCode(String csrf)
        {
            using (var client = new HttpClient())
            {
               
            }
        }
    }
}
