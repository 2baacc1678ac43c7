/*
 * Main window that builds its four pages once and swaps the chosen one into tabPage on each
 * navigation click, so a page keeps its state between visits. It points the shared backend's
 * message and refresh callbacks at this window, and if a login already exists it starts the login
 * check and profile fetch.
 */
using System.Windows;

namespace brabevel
{
    /// <summary>
    /// MainFrame.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrame : Window
    {
        public ConsolePage consolePage;
        PushCode pushCodePage;
        User userPage;
        MessagePage messagePage;

        public MainFrame()
        {
            InitializeComponent();
            BackendService bks = globals.bks;

            consolePage = new ConsolePage();
            pushCodePage = new PushCode();
            userPage = new User();
            messagePage = new MessagePage();

            // Dispatcher.Invoke runs the update on the UI thread and waits for it, so the backend
            // may call these callbacks from any thread; each message appears in the bar and is
            // also logged on the message page.
            bks.showSnacBar = msg => Dispatcher.Invoke(() =>
            {
                snacBar.Text = msg;
                messagePage.AddMessage(msg);
            });
            bks.updateUI = () => Dispatcher.Invoke(() => consolePage.UpdateUI());

            tabPage.Content = consolePage;

            if (bks.isLogin())
            {
                bks.checkLogin();
                bks.getUsrProfile(false);
            }
        }

        private void ConsoleBtn_Click(object sender, RoutedEventArgs e)
        {
            tabPage.Content = consolePage;
        }

        private void PushCodeBtn_Click(object sender, RoutedEventArgs e)
        {
            tabPage.Content = pushCodePage;
        }

        private void UserBtn_Click(object sender, RoutedEventArgs e)
        {
            tabPage.Content = userPage;
        }

        private void MessageBtn_Click(object sender, RoutedEventArgs e)
        {
            tabPage.Content = messagePage;
        }
    }
}
