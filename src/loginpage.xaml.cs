/*
 * Shows a QR code for login and waits for it to be used. Each time the page becomes visible, it
 * asks the shared BackendService for a new QR login and goes back if that fails. Otherwise it
 * decodes the image into qrImage and starts a one-second timer. The timer calls CheckQRLogin until
 * it succeeds while back navigation is possible, then stops and returns to the previous page;
 * unloading the page also stops it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace brabevel
{
    /// <summary>
    /// LoginPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoginPage : Page
    {
        private DispatcherTimer timer;
        public LoginPage()
        {
            InitializeComponent();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timerChecker);
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void Page_Initialized(object sender, EventArgs e)
        {
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        void timerChecker(object sender, EventArgs e)
        {
            BackendService bks = globals.bks;
            // Both conditions must hold; if the check succeeds but there is no back entry, polling
            // continues on later ticks.
            if (bks.CheckQRLogin() == true && NavigationService.CanGoBack)
            {
                loginResult.Visibility = Visibility.Visible;
                timer.Stop();
                NavigationService.GoBack();
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as Page).IsVisible != true)
            {
                return;
            }

            BackendService bks = globals.bks;
            if (bks.QRLogin() == false )
            {
                if (NavigationService != null && NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                return;
            }

            // Decodes the Base64 text after the first comma; with no comma IndexOf gives -1, so
            // the whole string is decoded.
            byte[] imgArry = Convert.FromBase64String(bks.QRLoginImg.Substring(bks.QRLoginImg.IndexOf(",") + 1));
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(imgArry);
            image.EndInit();

            qrImage.Source = image;

            timer.Start();
        }
    }
}
