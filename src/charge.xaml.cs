/*
 * Lets the user pick a number of 播时 with a slider, prices it from the charge configuration for the
 * current user type, and starts a payment. Slider changes recompute the bought count, bonus,
 * amount and real unit price in the fields, and UpdateUI writes them to the labels and decides
 * whether to offer an upgrade or downgrade checkbox. Paying creates a trade through the shared
 * BackendService and shows a QR dialog or opens a browser. It then starts a one-second timer that
 * polls the trade and navigates to the success page, or to the failure page after 120 ticks.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;

namespace brabevel
{
    /// <summary>
    /// Charge.xaml 的交互逻辑
    /// </summary>
    public partial class Charge : Page
    {
        /// <summary>
        /// Units the purchase yields, including any bonus from a matching reward tier; it starts as
        /// the slider's default count.
        /// </summary>
        private int TotalNewBuy;
        /// <summary>
        /// Money to pay: slider value times the unit price, before any bonus; e.g. a default count
        /// of 10 at price 1.5 gives 15.
        /// </summary>
        private double TotalAmount;

        private double StandardPrice;
        private double RealPrice;
        private int AwardLivetime;

        /// <summary>
        /// Stays false until Page_Initialized finishes, so slider events raised while the page is
        /// being built do not recompute the totals.
        /// </summary>
        private bool isReady = false;
        private bool acceptUpgrade = false;

        DispatcherTimer timer;
        string OutradeNo;
        /// <summary>
        /// Counts one-second polls since the timer started; the trade is treated as failed after
        /// 120 of them.
        /// </summary>
        int TradeCheckTimers = 0;
        /// <summary>
        /// Static, so every Charge instance shares it; it is refreshed from globals.bks in the
        /// constructor, in UpdateUI and on visibility change.
        /// </summary>
        private static BackendService bks;

        public Charge()
        {
            bks = globals.bks;
            
            TotalNewBuy = bks.chargeCfgs[bks.usr.userTpye].Slider.count;
            TotalAmount = Math.Round(TotalNewBuy * bks.chargeCfgs[bks.usr.userTpye].Price,2);

            StandardPrice = bks.chargeCfgs[bks.usr.userTpye].Price;

            InitializeComponent();
        }

        private void Page_Initialized(object sender, EventArgs e)
        {
            // Remaining time is divided by 60 and rounded to one decimal, so 150 shows as 2.5.
            LeftLiveTimeLabel.Text = "剩余播时: " + Math.Round(bks.usr.leftLiveTime / 60.0f, 1).ToString();
            LiveSlider.Value = bks.chargeCfgs[bks.usr.userTpye].Slider.count; 
            LiveSlider.Minimum = bks.chargeCfgs[bks.usr.userTpye].Slider.min;
            LiveSlider.Maximum = bks.chargeCfgs[bks.usr.userTpye].Slider.max;
            ReminderMsgLabel.Text = "请拖动滑块选择播时(有优惠)";
            AcceptUpgrade.IsChecked = acceptUpgrade;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timerChecker);

            isReady = true;
        }

        void timerChecker(object sender, EventArgs e)
        {
            TradeCheckTimers++;
            BackendService bks = globals.bks;
            if(bks.queryTrade(OutradeNo) == true)
            {
                timer.Stop();

                // Resetting the counter also keeps the timeout check below from firing on the same
                // tick after a success.
                TradeCheckTimers = 0;
                qrImageDlg.IsOpen = false;

                bks.getUsrProfile(false);
                ChargeSucc cs = new ChargeSucc();
                NavigationService.Navigate(cs);
            }
            // About two minutes of ticks without a confirmed trade ends on the failure page.
            if(TradeCheckTimers > 120)
            {
                timer.Stop();
          
                TradeCheckTimers = 0;
                qrImageDlg.IsOpen = false;

                ChargeFail cfl = new ChargeFail();
                NavigationService.Navigate(cfl);
            }
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if(NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            return;
        }

        private void PayBtn_Click(object sender, RoutedEventArgs e)
        {
            handlePay();
        }
        private async Task handlePay()
        {
            int pay_chanel = (int)BackendService.PayChannel.WX;
            if (xwPay.IsChecked == true)
            {
                pay_chanel = (int)BackendService.PayChannel.WX;
            }
            else if(aliPay.IsChecked == true)
            {
                pay_chanel = (int)BackendService.PayChannel.ALI;
            }
            else if (paypalPay.IsChecked == true)
            {
                pay_chanel = (int)BackendService.PayChannel.PAYPAL;
            }

            // The out parameter stores the trade number that timerChecker polls; an empty URL
            // returns here, so no dialog opens and polling never starts.
            string payurl = bks.createTrade((float)StandardPrice, TotalNewBuy, (float)TotalAmount, pay_chanel, acceptUpgrade, out OutradeNo) ;
            if(payurl.Length == 0)
            {
                return;
            }
            if(pay_chanel == (int)BackendService.PayChannel.ALI)
            {
                qrPayAli qa = new qrPayAli();
                qa.showQR(payurl);
                DialogHost.Show(qa);
            }
            else if(pay_chanel == (int)BackendService.PayChannel.WX)
            {
                qrPayWx qw = new qrPayWx();
                qw.showQR(payurl);
                DialogHost.Show(qw);
            }
            else if (pay_chanel == (int)BackendService.PayChannel.PAYPAL)
            {
                DialogHost.Show(new qrPayPaypal());
                openPaypalBrowser(payurl);
            }

            timer.Start();
        }

        private async void openPaypalBrowser(string url)
        {
            // Starts chrome.exe when is_Chrome finds its registry entry; otherwise the shell opens
            // the URL itself.
            if(is_Chrome() == true)
            {
                System.Diagnostics.Process.Start("chrome.exe", url);
            }
            else
            {
                System.Diagnostics.Process.Start(url);
            }  
        }

        private void LiveSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isReady == false)
            {
                return;
            }

            TotalNewBuy = Convert.ToInt32(LiveSlider.Value);
            TotalAmount = LiveSlider.Value * bks.chargeCfgs[bks.usr.userTpye].Price;

            bool findIt = false;

            // Every tier whose buyCount is below the slider value overwrites the results, so the
            // last matching tier in list order wins. For example, value 100 at price 2 gives an
            // amount of 200; a tier with buyCount 50 and rate 1.2 makes 120 units, a bonus of 20
            // and a real price of 1.67.
            for(int i = 0;i < bks.chargeCfgs[bks.usr.userTpye].rewards.Count;i++)
            {
                if (LiveSlider.Value > bks.chargeCfgs[bks.usr.userTpye].rewards[i].buyCount)
                {
                    findIt = true;
                    TotalNewBuy = Convert.ToInt32(LiveSlider.Value * bks.chargeCfgs[bks.usr.userTpye].rewards[i].rate);
                    AwardLivetime = TotalNewBuy - Convert.ToInt32(LiveSlider.Value);
                    RealPrice = Math.Round(TotalAmount / TotalNewBuy,2);
                }
            }
            // With no tier matched there is no bonus, the real price is the standard price and the
            // reminder stays hidden.
            if(findIt == false)
            {
                AwardLivetime = 0;
                RealPrice = StandardPrice;
                ReminderMsgLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                ReminderMsgLabel.Visibility = Visibility.Visible;
            }

            UpdateUI();
        }
        /// <summary>
        /// Writes the current totals to the labels and shows the offer checkbox when accumulated
        /// time plus this purchase passes the threshold for the user's type.
        /// </summary>
        private void UpdateUI()
        {
            bks = globals.bks;
            UserLevelLabel.Text = "新购总计：" + TotalNewBuy.ToString() + "个播时";
            TotalAmountLabel.Text = "金额：" + Math.Round(TotalAmount,2).ToString() + " 元";

            StandPriceLabel.Text = "(标准单价：" + bks.chargeCfgs[bks.usr.userTpye].Price.ToString() + " 元/播时)";

            ReminderMsgLabel.Text = "恭喜赠送您" + AwardLivetime.ToString() + "播时，实际单价(" + RealPrice.ToString() + ")";

            AcceptUpgrade.Visibility = Visibility.Hidden;

            // Type 0 is offered VIP above U2VIP, type 1 SVIP above U2SVIP, and type 2 a move to
            // VIP above D2VIP; any other type never sees the checkbox.
            if (bks.usr.userTpye == 0 && (bks.usr.totalLiveTime + TotalNewBuy) > bks.chargeCfgs[bks.usr.userTpye].U2VIP)
            {
                AcceptUpgrade.Visibility = Visibility.Visible;
                AcceptUpgrade.Content = "升级成VIP";
            }
            else if (bks.usr.userTpye == 1 && (bks.usr.totalLiveTime + TotalNewBuy) > bks.chargeCfgs[bks.usr.userTpye].U2SVIP)
            {
                AcceptUpgrade.Visibility = Visibility.Visible;
                AcceptUpgrade.Content = "升级成SVIP";
            }
            else if (bks.usr.userTpye == 2 && (bks.usr.totalLiveTime + TotalNewBuy) > bks.chargeCfgs[bks.usr.userTpye].D2VIP)
            {
                AcceptUpgrade.Visibility = Visibility.Visible;
                AcceptUpgrade.Content = "降级成VIP";
            }

            // A hidden offer is unchecked so that it cannot stay selected once the threshold is no
            // longer crossed.
            if (AcceptUpgrade.Visibility == Visibility.Hidden)
            {
                AcceptUpgrade.IsChecked = false;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            qrImageDlg.IsOpen = false;
            timer.Stop();
            TradeCheckTimers = 0;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reloads the remaining time and slider settings each time the page is shown; a
            // changed slider value recomputes the totals through LiveSlider_ValueChanged.
            if (this.Visibility == Visibility.Visible)
            {
                bks = globals.bks;

                LeftLiveTimeLabel.Text = "剩余播时: " + Math.Round(bks.usr.leftLiveTime / 60.0f, 1).ToString();
                LiveSlider.Value = bks.chargeCfgs[bks.usr.userTpye].Slider.count;
                LiveSlider.Minimum = bks.chargeCfgs[bks.usr.userTpye].Slider.min;
                LiveSlider.Maximum = bks.chargeCfgs[bks.usr.userTpye].Slider.max;
            }

        }

        /// <summary>
        /// Returns true only when the App Paths key for chrome.exe opens; for a missing key
        /// OpenSubKey returns null, the next call throws and the catch returns false.
        /// </summary>
        public static bool is_Chrome()
        {
            try
            {
                string strkey = "chrome.exe";
                Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + strkey, false);
                string sValue = string.Empty;

                subkey.GetValue(sValue);
                subkey.GetValueKind(sValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the checkbox state into acceptUpgrade, which handlePay passes to createTrade.
        /// </summary>
        private void AcceptUpgrade_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if(cb != null)
            {
                if(cb.IsChecked == true)
                {
                    acceptUpgrade = true;
                }
                else
                {
                    acceptUpgrade = false;
                }
            }
        }
    }
}
