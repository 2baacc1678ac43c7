/*
 * Shows the successful-charge page; going back removes the latest back-stack entry and then swaps
 * the main window's tab content to its console page, which requires the main window to be a
 * MainFrame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace brabevel
{
    /// <summary>
    /// ChargeSucc.xaml 的交互逻辑
    /// </summary>
    public partial class ChargeSucc : Page
    {
        public ChargeSucc()
        {
            InitializeComponent();
        }

        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.RemoveBackEntry();
            MainFrame winMain = (MainFrame)Application.Current.MainWindow;
            winMain.tabPage.Content = winMain.consolePage;
        }
    }
}
