/*
 * Shows the failed-charge page; its back button removes the latest back-stack entry and puts the
 * main window's console page into its tab area.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace brabevel
{
    /// <summary>
    /// ChargeFail.xaml 的交互逻辑
    /// </summary>
    public partial class ChargeFail : Page
    {
        public ChargeFail()
        {
            InitializeComponent();
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.RemoveBackEntry();
            MainFrame winMain = (MainFrame)Application.Current.MainWindow;
            winMain.tabPage.Content = winMain.consolePage;
        }
    }
}
