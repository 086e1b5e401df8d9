// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): how
// maximised windows are placed and kept maximised.
using System;
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public static class MaximizeBehavior
    {
        public static readonly DependencyProperty StayMaximizedProperty = DependencyProperty.RegisterAttached(
            "StayMaximized", typeof(bool), typeof(MaximizeBehavior), new PropertyMetadata(false, OnStayMaximizedChanged));

        public static bool GetStayMaximized(Window window)
        {
            return (bool)window.GetValue(StayMaximizedProperty);
        }

        /// <summary>
        /// With true, the window is maximised again whenever it is restored to its normal size.
        /// </summary>
        public static void SetStayMaximized(Window window, bool value)
        {
            window.SetValue(StayMaximizedProperty, value);
        }

        /// <summary>
        /// Places the window, before it is first shown, on the monitor under the mouse pointer, so
        /// that maximising it fills that monitor and not the one where Windows last saw it. Call it
        /// before the window's own SourceInitialized handlers are added.
        /// </summary>
        public static void Attach(Window window)
        {
            window.SourceInitialized += (sender, e) =>
            {
                System.Drawing.Rectangle area = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition).WorkingArea;
                DpiScale dpi = VisualTreeHelper.GetDpi(window);
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = area.Left / dpi.DpiScaleX;
                window.Top = area.Top / dpi.DpiScaleY;
            };
        }

        private static void OnStayMaximizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window == null)
            {
                return;
            }
            window.StateChanged -= KeepMaximized;
            if ((bool)e.NewValue)
            {
                window.StateChanged += KeepMaximized;
                window.WindowState = WindowState.Maximized;
            }
        }

        private static void KeepMaximized(object sender, EventArgs e)
        {
            var window = (Window)sender;
            if (window.WindowState == WindowState.Normal)
            {
                window.WindowState = WindowState.Maximized;
            }
        }
    }
}
