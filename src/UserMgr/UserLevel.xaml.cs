/*
 * Page whose code only handles the back button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace brabevel
{
    /// <summary>
    /// UserLevel.xaml 的交互逻辑
    /// </summary>
    public partial class UserLevel : Page
    {
        public UserLevel()
        {
            InitializeComponent();
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            // GoBack is called only when the journal has an earlier entry, so on a first page the
            // click does nothing.
            if(NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
