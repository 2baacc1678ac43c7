/*
 * Builds the live console page from the shared backend service: one check box per site in
 * bks.sites, plus a start/stop button and a status line that follow bks.JobStatus (1 means no live
 * job). UpdateUI only adds boxes for site names it has not seen, so calling it again keeps the
 * user's ticks. The button sends the ticked site names to createJob, or calls closeJob, and then
 * asks for the job status. A 3-second timer polls the job status, but only while the page is
 * visible and the user is logged in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace brabevel
{
    /// <summary>
    /// ConsolePage.xaml 的交互逻辑
    /// </summary>
    public partial class ConsolePage : Page
    {
        private BackendService bks;
        private DispatcherTimer timer;
        /// <summary>
        /// Keyed by site name, so each site gets exactly one box however often UpdateUI runs.
        /// </summary>
        private Dictionary<string, CheckBox> siteBoxes = new Dictionary<string, CheckBox>();

        public ConsolePage()
        {
            InitializeComponent();
            bks = globals.bks;
            timer = new DispatcherTimer();
            // Polls every 3 seconds once started; nothing starts it until the page becomes
            // visible.
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Tick += timerChecker;
            // Runs before the page is shown, so bks.sites must already be filled for the boxes to
            // appear.
            UpdateUI();
        }

        public void UpdateUI()
        {
            foreach (var site in bks.sites.Keys)
            {
                if (!siteBoxes.ContainsKey(site))
                {
                    CheckBox cb = new CheckBox();
                    cb.Content = site;
                    cb.Margin = new Thickness(4);
                    siteBoxes.Add(site, cb);
                    SiteList.Children.Add(cb);
                }
            }
            // JobStatus 1 offers "start live"; any other value offers "stop live".
            StartBtnLabel.Text = bks.JobStatus == 1 ? "开始直播" : "停止直播";
            if (!bks.isLogin())
            {
                StatusLabel.Text = "请先登录";
            }
            else
            {
                StatusLabel.Text = bks.JobStatus == 1 ? "未开播" : "直播中";
            }
        }

        void timerChecker(object sender, EventArgs e)
        {
            // Logged-out users are never polled, even if the timer is running.
            if (bks.isLogin())
            {
                bks.getJobStatus();
            }
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            if (bks.isLogin() != true)
            {
                NavigationService.Navigate(new LoginPage());
                return;
            }
            // Status 1 means nothing is live, so the click starts a job; any other status stops
            // it.
            if (bks.JobStatus == 1)
            {
                Dictionary<string, bool> sitenames = new Dictionary<string, bool>();
                foreach (var item in siteBoxes)
                {
                    // IsChecked is a nullable bool, so an undetermined box counts as unticked.
                    if (item.Value.IsChecked == true)
                    {
                        sitenames.Add(item.Key, true);
                    }
                }
                bks.createJob(sitenames);
            }
            else
            {
                bks.closeJob();
            }
            // Asks for the new status after either branch, so the next UI refresh can show it.
            bks.getJobStatus();
        }

        private void BiliBtn_Click(object sender, RoutedEventArgs e)
        {
            WizardBrowser wb = new WizardBrowser();
            wb.Show();
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both show and hide, so boxes for sites added while the page was away are
            // created.
            UpdateUI();
            if (IsVisible && bks.isLogin())
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }
    }
}
