/*
 * Code-behind only loads the XAML-defined control; it has no methods of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// qrPayPaypal.xaml 的交互逻辑
    /// </summary>
    public partial class qrPayPaypal : UserControl
    {
        public qrPayPaypal()
        {
            InitializeComponent();
        }
    }
}
