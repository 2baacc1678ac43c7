/*
 * Code-behind for a window that only loads its XAML; PushCode opens it modally.
 */
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// OBSCfgImg.xaml 的交互逻辑
    /// </summary>
    public partial class OBSCfgImg : Window
    {
        public OBSCfgImg()
        {
            InitializeComponent();
        }
    }
}
