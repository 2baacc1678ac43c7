/*
 * A help window whose back button steps MyIE back one page, and does nothing when MyIE has no
 * history.
 */
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// HelpWin.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWin : Window
    {
        public HelpWin()
        {
            InitializeComponent();
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if (MyIE.CanGoBack)
            {
                MyIE.GoBack();
            }
        }
    }
}
