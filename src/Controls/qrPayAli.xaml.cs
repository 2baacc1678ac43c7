/*
 * User control that displays a QR code image handed to showQR as a base64 string.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace brabevel
{
    /// <summary>
    /// qrPayAli.xaml 的交互逻辑
    /// </summary>
    public partial class qrPayAli : UserControl
    {
        public qrPayAli()
        {
            InitializeComponent();
        }

        public void showQR(String img)
        {
            // Everything through the first comma is dropped, removing a data URI prefix; with no
            // comma IndexOf gives -1 and the whole string is decoded. Invalid base64 throws
            // FormatException to the caller.
            var bytes = Convert.FromBase64String(img.Substring(img.IndexOf(",") + 1));

            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();

            qrImage.Source = image;
        }
    }
}
