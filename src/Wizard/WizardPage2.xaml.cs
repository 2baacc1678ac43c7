/*
 * Wizard page that opens a browser extension page in chrome.exe after confirming the browser is
 * installed, and opens helper windows from its images. is_Chrome looks for chrome.exe's App Paths
 * registry key, first machine-wide and then per-user, and shows its own message box when neither
 * is found.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace brabevel
{
    /// <summary>
    /// WizardPage2.xaml 的交互逻辑
    /// </summary>
    public partial class WizardPage2 : Page
    {
        public WizardPage2()
        {
            InitializeComponent();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BiliCfg bl = new BiliCfg();
            bl.Show();
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button is grayed before the check, so it stays gray even when is_Chrome returns
            // false.
            StartBtn.Background = Brushes.Gray;
            if (!is_Chrome())
            {
                return;
            }
            Process.Start("chrome.exe", "https://chrome.google.com/webstore/detail/%E5%B0%8F%E4%B9%8C%E9%BE%9F%E5%A4%9A%E6%92%AD%E6%8F%92%E4%BB%B6/ffncmmojkoefikplldmnhnogbakllmhg"); //在PATH中存在chrome.exe
        }

        private void chromeExImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChromeEx ce = new ChromeEx();
            ce.Show();
        }

        public static bool is_Chrome()
        {
            //检测是否有chrome浏览器
            try
            {
                string name = "chrome.exe";
                // If the key is absent, OpenSubKey returns null and the next call throws, so the
                // empty catch falls through to the per-user check. Reading the default value
                // (empty name) is only a probe, and its results are discarded.
                RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + name, false);
                string path = String.Empty;
                localMachine.GetValue(path);
                localMachine.GetValueKind(path);

                return true;
            }
            catch
            {

            }
            try
            {
                string name = "chrome.exe";
                RegistryKey currentUser = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + name, false);
                string path = String.Empty;
                currentUser.GetValue(path);
                currentUser.GetValueKind(path);

                return true;
            }
            catch
            {

            }
            // Reached only when neither hive check returned; the caller gets false and shows
            // nothing further.
            MessageBox.Show("本机似乎没有安装谷歌官方Chrome浏览器！请先到官方站点下载安装，然后重新执行向导!", "提示");
            return false;
        }
    }
}
