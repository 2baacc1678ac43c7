// Stands in for the MaterialDesignThemes package (not served here): only the DialogHost and Card
// that brabevel's pages use, under the package's XAML namespace.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows DialogContent in a popup centred over its own content while IsOpen is true.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            "DialogContent", typeof(object), typeof(DialogHost), new PropertyMetadata(null, OnDialogContentChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(DialogHost), new PropertyMetadata(false, OnIsOpenChanged));
        public static readonly DependencyProperty CloseOnClickAwayProperty = DependencyProperty.Register(
            "CloseOnClickAway", typeof(bool), typeof(DialogHost), new PropertyMetadata(false, OnCloseOnClickAwayChanged));

        private static readonly List<DialogHost> loadedHosts = new List<DialogHost>();
        private readonly Popup popup = new Popup();
        private readonly ContentControl popupContent = new ContentControl();

        public DialogHost()
        {
            popup.PlacementTarget = this;
            popup.Placement = PlacementMode.Center;
            popup.StaysOpen = true;
            popup.Child = new Border { Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = popupContent };
            popup.Closed += (s, e) => IsOpen = false;
            Loaded += (s, e) => loadedHosts.Add(this);
            Unloaded += (s, e) => { loadedHosts.Remove(this); IsOpen = false; };
        }

        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool CloseOnClickAway
        {
            get { return (bool)GetValue(CloseOnClickAwayProperty); }
            set { SetValue(CloseOnClickAwayProperty, value); }
        }

        /// <summary>
        /// Puts the content into the DialogHost of the page on screen and opens it.
        /// </summary>
        public static void Show(object content)
        {
            // When no loaded host is visible this stub does nothing, and with several it fills the
            // one loaded last; the library's Show instead throws unless exactly one host
            // qualifies, and it returns a task that completes when the dialog closes, whereas this
            // returns nothing.
            for (int i = loadedHosts.Count - 1; i >= 0; i--)
            {
                if (loadedHosts[i].IsVisible)
                {
                    loadedHosts[i].DialogContent = content;
                    loadedHosts[i].IsOpen = true;
                    return;
                }
            }
        }

        private static void OnDialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialogHost)d).popupContent.Content = e.NewValue;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialogHost)d).popup.IsOpen = (bool)e.NewValue;
        }

        private static void OnCloseOnClickAwayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialogHost)d).popup.StaysOpen = !(bool)e.NewValue;
        }
    }

    /// <summary>
    /// A framed panel.
    /// </summary>
    public class Card : ContentControl
    {
    }
}
