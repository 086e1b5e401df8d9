// Replacement for the maker's DentalConfig library (not to be had): the modal window that the
// replacement's message boxes and selection dialogs share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    internal static class ChoiceWindow
    {
        /// <summary>
        /// Shows a modal window with a text, an optional element below it and one button per entry
        /// of <paramref name="buttons"/> (beside each other, or one under the other when
        /// <paramref name="stacked"/>). Returns the index of the button clicked, -1 when the window
        /// is closed otherwise; with <paramref name="requireChoice"/> it closes only by a button.
        /// Runs on the UI thread when called from another.
        /// </summary>
        internal static int Show(Window owner, string title, string text, UIElement content, IList<object> buttons, bool stacked, bool requireChoice = false)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                return (int)Application.Current.Dispatcher.Invoke(new Func<int>(() => Show(owner, title, text, content, buttons, stacked, requireChoice)));
            }
            int chosen = -1;
            var window = new Window
            {
                Title = title ?? "",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 300,
                MaxWidth = 800,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            Window ownerWindow = owner ?? (Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive));
            if (ownerWindow != null && ownerWindow != window && ownerWindow.IsVisible)
            {
                window.Owner = ownerWindow;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            var panel = new StackPanel { Margin = new Thickness(12) };
            if (!string.IsNullOrEmpty(text))
            {
                panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            }
            if (content != null)
            {
                panel.Children.Add(content);
            }
            var buttonPanel = new StackPanel
            {
                Orientation = stacked ? Orientation.Vertical : Orientation.Horizontal,
                HorizontalAlignment = stacked ? HorizontalAlignment.Stretch : HorizontalAlignment.Right,
                Margin = new Thickness(0, 12, 0, 0)
            };
            for (int i = 0; i < buttons.Count; i++)
            {
                int index = i;
                var button = new Button
                {
                    Content = buttons[i],
                    MinWidth = 80,
                    Padding = new Thickness(8, 3, 8, 3),
                    Margin = new Thickness(4),
                    HorizontalContentAlignment = stacked ? HorizontalAlignment.Left : HorizontalAlignment.Center,
                    IsDefault = i == 0
                };
                button.Click += (sender, e) =>
                {
                    chosen = index;
                    window.Close();
                };
                buttonPanel.Children.Add(button);
            }
            panel.Children.Add(buttonPanel);
            window.Content = panel;
            if (requireChoice)
            {
                window.Closing += (sender, e) => e.Cancel = chosen < 0;
            }
            window.ShowDialog();
            return chosen;
        }
    }
}
