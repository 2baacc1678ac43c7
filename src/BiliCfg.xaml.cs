using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// Interaction logic for BiliCfg.xaml
    /// </summary>
    public partial class BiliCfg : Window
    {
        public BiliCfg()
        {
            // Builds the controls from BiliCfg.xaml; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
