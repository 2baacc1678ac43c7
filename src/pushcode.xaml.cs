/*
 * Shows the user's push server and push code from the shared BackendService profile and lets the
 * user copy either one to the clipboard. Both values are read in the constructor and again on
 * every visibility change, which also enables the assistant button only while the user is logged
 * in. A user who is not logged in is sent to LoginPage by the copy buttons instead of getting a
 * copy.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace brabevel
{
    /// <summary>
    /// PushCode.xaml 的交互逻辑
    /// </summary>
    public partial class PushCode : Page 
    {
        /// <summary>
        /// The constructor replaces this initial value with bks.usr.dlSvr before it is ever used.
        /// </summary>
        string Server = "rtmp://push.example/live/";

        string PushLiveCode;

        private BackendService bks;

        public PushCode()
        {
            InitializeComponent();

            bks = globals.bks;

            Server = bks.usr.dlSvr;
            PushLiveCode = bks.usr.dlPushCode;

            dlSvr.Text = Server;

            dlPushCode.Text = PushLiveCode;
        }

        private void obsimg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OBSCfgImg obs = new OBSCfgImg();
            // Modal, so the page waits until the image window closes.
            obs.ShowDialog();
        }

        private void Copy_Svr_Click(object sender, RoutedEventArgs e)
        {
            if (bks.isLogin() != true)
            {
                NavigationService.Navigate(new LoginPage());
                return;
            }
            // A null value copies an empty string instead, since Clipboard.SetText rejects null.
            if (Server != null)
            {
                Clipboard.SetText(Server);
            }
            else
            {
                Clipboard.SetText("");
            }
        }

        private void Copy_pushCode_Click(object sender, RoutedEventArgs e)
        {
            if (bks.isLogin() != true)
            {
                NavigationService.Navigate(new LoginPage());
                return;
            }
            if (PushLiveCode != null)
            {
                Clipboard.SetText(PushLiveCode);
            }
            else
            {
                Clipboard.SetText("");
            }
        }

        /// <summary>
        /// Runs on hiding as well as on showing, so the values are refreshed either way.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Server = bks.usr.dlSvr;
            PushLiveCode = bks.usr.dlPushCode;

            dlSvr.Text = Server;

            dlPushCode.Text = PushLiveCode;



            if (bks.isLogin() == true)
            {
                AssistenBtn.IsEnabled = true;
            }
            else
            {
                AssistenBtn.IsEnabled = false;
            }
        }

        

        private void AssistenBtn_Click(object sender, RoutedEventArgs e)
        {
            // Show is non-modal, so each click opens another WizardWin.
            WizardWin ww = new WizardWin();
            ww.Show();
        }
    }
}
