/*
 * A wizard page with no logic in its code-behind; it only builds its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// wizardpage4.xaml 的交互逻辑
    /// </summary>
    public partial class WizardPage4 : Page
    {
        public WizardPage4()
        {
            InitializeComponent();
        }
    }
}
