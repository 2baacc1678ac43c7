/*
 * Account page whose buttons navigate to login, recharge and level pages or show resource images
 * in a popup. The recharge and level pages are created on first use and kept in fields, so
 * returning to them reuses the same instance. Login always gets a fresh LoginPage. Buying time
 * first checks globals.bks.isLogin() and sends a logged-out user to login instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace brabevel
{
    /// <summary>
    /// User.xaml 的交互逻辑
    /// </summary>
    public partial class User : Page
    {
        Charge chargePage;
        UserLevel usrLevelPage;
        public User()
        {
            InitializeComponent();
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            LoginPage p = new LoginPage();
            NavigationService.Navigate(p);
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The label follows whether the shared service holds a session id: empty shows the
            // login text, anything else offers to log in again.
            if(globals.bks.usr.sessionID.Length == 0)
            {
                LoginBtnLabel.Text = "登 录";
                return;
            }
            LoginBtnLabel.Text = "重新登录";

        }

        private void BuyLiveTimeBtn_Click(object sender, RoutedEventArgs e)
        {
            if(!globals.bks.isLogin())
            {
                LoginPage lp = new LoginPage();
                NavigationService.Navigate(lp);
                return;
            }
            if(chargePage == null)
            {
                chargePage = new Charge();
            }
            NavigationService.Navigate(chargePage);
        }

        private void UserLeveBtn_Click(object sender, RoutedEventArgs e)
        {
            if(usrLevelPage ==null)
            {
                usrLevelPage = new UserLevel();
            }
            NavigationService.Navigate(usrLevelPage);
        }

        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.livehelper.example/help.html");
        }

        private void ContactBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // A missing or unloadable resource image throws here, and the empty catch leaves the
            // popup closed.
            var img = new BitmapImage(new Uri("pack://application:,,,/yonghu.jpg"));
                qrXcxImage.Source = img;
                qrImageDlg.IsOpen = true;
            }
            catch (Exception){ }
        }

        private void ShareBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

            // Same image and popup as the contact button.
            var img = new BitmapImage(new Uri("pack://application:,,,/yonghu.jpg"));
                qrXcxImage.Source = img;
                qrImageDlg.IsOpen = true;
            }
            catch (Exception){ }

        }

        private void ActivityBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Same popup, but with a different resource image.
            var img = new BitmapImage(new Uri("pack://application:,,,/pingou.jpg"));
                qrXcxImage.Source = img;
                qrImageDlg.IsOpen = true;
            }
            catch (Exception){ }
        }
    }
}
