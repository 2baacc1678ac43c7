/*
 * A page that lists messages: AddMessage appends each one to MsgList as a wrapping TextBlock, and
 * the back button returns when history exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace brabevel
{
    /// <summary>
    /// MessagePage.xaml 的交互逻辑
    /// </summary>
    public partial class MessagePage : Page
    {
        public string[] contentList;


        public MessagePage()
        {
            InitializeComponent();
        }

        public void AddMessage(string msg)
        {
            // Each call creates a new TextBlock, so repeated messages appear as separate entries.
            TextBlock tbk = new TextBlock();
            tbk.Text = msg;
            tbk.TextWrapping = TextWrapping.Wrap;
            MsgList.Items.Add(tbk);
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
