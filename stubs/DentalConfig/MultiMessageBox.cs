// Replacement for the maker's DentalConfig library (not to be had): a question with one button
// per answer, shown as a plain WPF window.
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    public static class MultiMessageBox
    {
        /// <summary>
        /// Shows the translated text with a button per translated answer; returns the index of the
        /// chosen answer, -1 when the window is closed without one.
        /// </summary>
        public static int Show(string textKey, params string[] answerKeys)
        {
            int result = -1;
            var buttons = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
            var window = new Window
            {
                Title = ConfigBase.Translation[textKey],
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize
            };
            for (int i = 0; i < answerKeys.Length; i++)
            {
                int index = i;
                var button = new Button { Content = ConfigBase.Translation[answerKeys[i]], Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (s, e) => { result = index; window.Close(); };
                buttons.Children.Add(button);
            }
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = ConfigBase.Translation[textKey], TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(4) });
            panel.Children.Add(buttons);
            window.Content = panel;
            window.ShowDialog();
            return result;
        }
    }
}
