/*
 * Wizard page whose two images each open a separate guide window, with a new instance on every
 * click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace brabevel
{
    /// <summary>
    /// WizardPage1.xaml 的交互逻辑
    /// </summary>
    public partial class WizardPage1 : Page
    {
        public WizardPage1()
        {
            InitializeComponent();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Show is modeless, so repeated clicks open several BiliCfg windows at once.
            BiliCfg bl = new BiliCfg();
            bl.Show();
        }

        private void Image_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            OBSCfgImg obs = new OBSCfgImg();
            obs.Show();
        }
    }
}
