/*
 * Four-step wizard window whose pages are built once, so what is entered on them survives moving
 * back and forth while the Prev and Next buttons step pageIndex through the array.
 */
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// WizardWin.xaml 的交互逻辑
    /// </summary>
    public partial class WizardWin : Window
    {
        private Page[] pages;
        private int pageIndex = 0;

        public WizardWin()
        {
            InitializeComponent();
            pages = new Page[] { new WizardPage1(), new WizardPage2(), new WizardPage3(), new WizardPage4() };
            wizardFrame.Content = pages[pageIndex];
        }

        private void PrevBtn_Click(object sender, RoutedEventArgs e)
        {
            if (pageIndex > 0)
            {
                pageIndex--;
                wizardFrame.Content = pages[pageIndex];
            }
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // On the last page (index 3 of 4), Next closes the window instead of advancing, so
            // pageIndex never runs past the array.
            if (pageIndex == pages.Length - 1)
            {
                this.Close();
                return;
            }
            pageIndex++;
            wizardFrame.Content = pages[pageIndex];
        }
    }
}
