/*
 * Lets the user choose or type a streaming bitrate, keeps it within a limit set by the user type,
 * shows a warning panel above a threshold, and on unload writes the bitrate and a push server and
 * key into the obs-studio configuration under roaming AppData before closing obs64. The bitrate
 * lives only in RateList's text: the radio buttons and the drop-down set it, and LostFocus and
 * KeyUp check and clamp it. Page_Unloaded then reads that text and writes basic.ini, service.json
 * and streamEncoder.json. All handlers read the shared globals.bks user object, so it must be
 * filled in before this page is built.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace brabevel
{
    /// <summary>
    /// wizardpage3.xaml 的交互逻辑
    /// </summary>
    public partial class WizardPage3 : Page
    {
        BackendService bks = null;
        public WizardPage3()
        {
            InitializeComponent();

            // Starts on the office-preview option with the first bitrate entry selected.
            otherRadio.IsChecked = true;
            RateList.SelectedIndex = 0;

            bks = globals.bks;
        }

        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OBSCfgImg dlg = new OBSCfgImg();
            dlg.Show();
        }

        private void gameRadio_Checked(object sender, RoutedEventArgs e)
        {

            // 游戏内预览
            RateList.SelectedIndex = 1;
        }

        private void otherRadio_Checked(object sender, RoutedEventArgs e)
        {
            //办公软件预览
            RateList.SelectedIndex = 0;
        }
       
        private void RateList_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }
        
        /// <summary>
        /// The selected item's content is parsed as an integer, and any value above 5000 shows the
        /// warning; content that does not parse throws, and the empty catch leaves the panel as it
        /// was.
        /// </summary>
        private void RateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {

                var item = RateList.SelectedItem as ComboBoxItem;
                if (item == null) return;

                if (Int32.Parse(item.Content.ToString()) > 5000)
                {
                    msgwin.Visibility = Visibility.Visible;
                } else
                {
                    msgwin.Visibility = Visibility.Hidden;
                }
            }
            catch(Exception ex) { }
            
        }

        /// <summary>
        /// Accepts only digits, '.' and '-', rejects a second dot or a second minus, and then needs
        /// a real or integer shape; an empty string fails, while "-" alone passes through the
        /// integer pattern.
        /// </summary>
        public bool IsNumber(string strNumber)
        {
            Regex notNumberReg = new Regex(@"[^0-9.-]");
            Regex twoPointReg = new Regex(@"[0-9]*[.][0-9]*[.][0-9]*");
            Regex twoSplitReg = new Regex(@"[0-9]*[-][0-9]*[-][0-9]*");
            string realNumberString = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
            string intNumberString = @"^([-]|[0-9])[0-9]*$";
            Regex numberReg = new Regex("(" + realNumberString + ")|(" + intNumberString + ")");

            return !notNumberReg.IsMatch(strNumber) &&
              !twoPointReg.IsMatch(strNumber) &&     //两个小数点排除
              !twoSplitReg.IsMatch(strNumber) &&     //两个负号排除
              numberReg.IsMatch(strNumber);   //数字以外排除
        }
        
        private void RateList_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Callers also need int.TryParse, so "12.5" passes IsNumber but still resets to 2500;
        /// otherwise type-2 users are capped at 11000 and all others at 8000, so a type-1 entry of
        /// 9000 becomes 8000 and shows the warning.
        /// </summary>
        private void RateList_LostFocus(object sender, RoutedEventArgs e)
        {
            var obj = sender as ComboBox;
            if (obj == null) return;

            if (!IsNumber(obj.Text) || !int.TryParse(obj.Text, out int rate))
            {
                RateList.Text = "2500";
                return;
            } else
            {
                int max = bks.usr.userTpye == 2 ? 11000 : 8000;
                if (Int32.Parse(obj.Text)>max)
                {
                    obj.Text = max.ToString();
                }

                if (Int32.Parse(obj.Text) > 5000)
                {
                    msgwin.Visibility = Visibility.Visible;
                } else
                {
                    msgwin.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Any exception silently ends the remaining steps, so a failed service.json write leaves
        /// streamEncoder.json unchanged and obs64 running.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            
            try
                {
                // obs的配置目录
                string[] arr = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+ "\\obs-studio");
                if (arr.Length == 0) return;

                string ini_file = arr[0];
                // Replace acts on the whole path string, so each occurrence of "basic.ini" in it
                // is swapped.
                string service_json = ini_file.Replace("basic.ini", "service.json");
                string streamEncoder_json = ini_file.Replace("basic.ini", "streamEncoder.json");

                //非常重要 不能用obs的高延迟

                WritePrivateProfileString("SimpleOutput", "VBitrate", RateList.Text, ini_file);
                WritePrivateProfileString("Output", "DelayEnable", "false", ini_file);

                //--------------   第一个 service.json   -----------------
                dynamic RTMP_obj = JsonConvert.DeserializeObject(
                    "{\r\n    \"settings\": {\r\n        \"bwtest\": false,\r\n        \"key\": \"\",\r\n        \"server\": \"\",\r\n        \"use_auth\": false\r\n    },\r\n    \"type\": \"rtmp_custom\"\r\n}");

                if (File.Exists(service_json))
                {
                    RTMP_obj = JsonConvert.DeserializeObject(File.ReadAllText(service_json));
                }

                // An existing file without a "settings" object makes this indexing throw, which
                // ends the unload work.
                RTMP_obj["settings"]["server"] = bks.usr.dlSvr;
                RTMP_obj["settings"]["key"] = bks.usr.dlPushCode;
                File.WriteAllText(service_json, JsonConvert.SerializeObject(RTMP_obj));

                //--------------   第二个 streamEncoder.json   -----------------
                //保持原有数据
                dynamic encoder_obj = JsonConvert.DeserializeObject(
                    "{}");

                if (File.Exists(streamEncoder_json))
                {
                    encoder_obj = JsonConvert.DeserializeObject(File.ReadAllText(streamEncoder_json));
                }

                // If RateList.Text is not an integer at unload, this throws after basic.ini and
                // service.json have already been written.
                encoder_obj["bitrate"] = int.Parse(RateList.Text);
                encoder_obj["keyint_sec"] = 2;
                encoder_obj["rate_control"] = "CBR";

                File.WriteAllText(streamEncoder_json, JsonConvert.SerializeObject(encoder_obj));

                // Runs last, so it is reached only when every write succeeded.
                closeProc("obs64");
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Process.ToString gives the type name followed by the process name in parentheses; the
        /// text between them is compared case-sensitively with ProcName, and each match is asked to
        /// close its main window and is killed if that request returns false.
        /// </summary>
        private bool closeProc(string ProcName)//ProcName为进程名称
        {
            bool closed = false;
            //获取系统中的所有进程，存入陈列中
            System.Diagnostics.Process[] prpList = System.Diagnostics.Process.GetProcesses();

            string strName = "";
            string strText;
            int iStarPos;
            int iEndPos;
            for (int i1 = 0; i1 < prpList.Length; i1++)
            {
                strText = prpList[i1].ToString();//读取一个进程°
                iStarPos = strText.IndexOf("(") + 1;
                iEndPos = strText.IndexOf(")");
                strName = strText.Substring(iStarPos, iEndPos - iStarPos);

                if (strName == ProcName)
                {
                    if (!prpList[i1].CloseMainWindow())//关闭进程
                    {
                        prpList[i1].Kill();
                    }
                    // Set as soon as a match is handled, even though a window close may not have
                    // ended the process yet.
                    closed = true;
                }
            }
            return closed;
        }

        // 链接到DLL
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key,
            string val, string filePath);

        // 递归取所有文件
        public static string[] GetFiles(string dir)
        {
            // Walks the tree recursively, and an unreadable root directory gives an empty array.
            List<string> foundFiles = new List<string>();
            try
            {
                string[] fileOrDirArr = Directory.GetFileSystemEntries(dir);
                foreach (string fileOrDir in fileOrDirArr)
                {
                    try
                    {
                        // Entries whose attributes cannot be read are skipped by the inner catch.
                        bool isFile = (File.GetAttributes(fileOrDir) & FileAttributes.Directory) != FileAttributes.Directory;
                        // Substring match, so a file such as "basic.ini.bak" is also collected.
                        if (isFile && fileOrDir.Contains("basic.ini"))
                            foundFiles.Add(fileOrDir);
                        if (!isFile)
                            foundFiles.AddRange(GetFiles(fileOrDir));
                    }
                    catch { }
                }
            }
            catch { }
            return foundFiles.ToArray();
        }

        public string obsRtmpSvr = "";
        public string obsPushCode = "";
        private void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://obsproject.com/");
        }

        /// <summary>
        /// Runs on every key release, so clearing the box or typing only "-" resets it to 2500 at
        /// once; caps are 3000, 8000 and 11000 for user types 0, 1 and 2, and other types are not
        /// capped.
        /// </summary>
        private void RateList_Keyup(object sender, System.Windows.Input.KeyEventArgs e)
        {

            var obj = sender as ComboBox;
            if (obj == null) return;

            if (!IsNumber(obj.Text) || !int.TryParse(obj.Text, out int rate))
            {
                RateList.Text = "2500";
                return;
            }
            else
            {
                if (bks.usr.userTpye == 0 && int.Parse(obj.Text) > 3000)
                {
                    obj.Text = "3000";
                } else if (bks.usr.userTpye == 1 && int.Parse(obj.Text) > 8000)
                {
                    obj.Text = "8000";
                } else if (bks.usr.userTpye == 2 && int.Parse(obj.Text) > 11000)
                {
                    obj.Text = "11000";
                }
            }

            // Warning thresholds are 2000, 5000 and 6500 by user type and use the clamped text, so
            // a type-0 entry of 3500 becomes 3000 and shows the warning.
            if (bks.usr.userTpye == 0 && int.Parse(obj.Text) > 2000)
            {
                msgwin.Visibility = Visibility.Visible;

            }
            else if (bks.usr.userTpye == 1 && int.Parse(obj.Text) > 5000)
            {
                msgwin.Visibility = Visibility.Visible;
            } else if (bks.usr.userTpye == 2 && int.Parse(obj.Text) > 6500)
            {
                msgwin.Visibility = Visibility.Visible;
            }
            else
            {
                msgwin.Visibility = Visibility.Hidden;
            }

        }
    }
}
