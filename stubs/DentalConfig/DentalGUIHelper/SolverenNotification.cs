// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): a
// notice that appears at the corner of the screen without stopping the user's work.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// Texts and titles may be translation keys or texts: a key is translated, a text is shown as
    /// it is. The notice stays until closed, or closes by itself after a few seconds with autoClose.
    /// </summary>
    public static class SolverenNotification
    {
        private static readonly TimeSpan AutoCloseAfter = TimeSpan.FromSeconds(6);

        public static void Show(string textOrKey, bool autoClose)
        {
            Show(textOrKey, "Information", MessageBoxImage.Information, autoClose);
        }

        public static void Show(string textOrKey, string titleOrKey)
        {
            Show(textOrKey, titleOrKey, MessageBoxImage.Information, false);
        }

        public static void Show(string textOrKey, string titleOrKey, MessageBoxImage image)
        {
            Show(textOrKey, titleOrKey, image, false);
        }

        public static void Show(string textOrKey, string titleOrKey, MessageBoxImage image, bool autoClose)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Show(textOrKey, titleOrKey, image, autoClose)));
                return;
            }
            var window = new Window
            {
                Title = ConfigBase.Translation[titleOrKey ?? ""],
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 450,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                Topmost = true,
                ShowActivated = false,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.Manual
            };
            var panel = new DockPanel { Margin = new Thickness(12) };
            var ok = new Button { Content = ConfigBase.Translation["OK"], MinWidth = 80, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => window.Close();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            System.Drawing.Icon icon = GetIcon(image);
            if (icon != null)
            {
                var picture = new Image
                {
                    Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Top
                };
                DockPanel.SetDock(picture, Dock.Left);
                panel.Children.Add(picture);
            }
            panel.Children.Add(new TextBlock { Text = ConfigBase.Translation[textOrKey ?? ""], TextWrapping = TextWrapping.Wrap });
            window.Content = panel;
            window.Loaded += (sender, e) =>
            {
                Rect area = SystemParameters.WorkArea;
                window.Left = area.Right - window.ActualWidth - 10;
                window.Top = area.Bottom - window.ActualHeight - 10;
            };
            if (autoClose)
            {
                var timer = new DispatcherTimer { Interval = AutoCloseAfter };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    window.Close();
                };
                timer.Start();
            }
            window.Show();
        }

        private static System.Drawing.Icon GetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    return System.Drawing.SystemIcons.Error;
                case MessageBoxImage.Warning:
                    return System.Drawing.SystemIcons.Warning;
                case MessageBoxImage.Question:
                    return System.Drawing.SystemIcons.Question;
                case MessageBoxImage.Information:
                    return System.Drawing.SystemIcons.Information;
                default:
                    return null;
            }
        }
    }
}
