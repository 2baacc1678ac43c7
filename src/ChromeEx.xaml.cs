/*
 * Code-behind for a window that only loads its XAML-defined content and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// ChromeEx.xaml 的交互逻辑
    /// </summary>
    public partial class ChromeEx : Window
    {
        public ChromeEx()
        {
            InitializeComponent();
        }
    }
}
