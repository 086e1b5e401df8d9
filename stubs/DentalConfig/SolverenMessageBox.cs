// Replacement for the maker's DentalConfig library (not to be had): the program's message box,
// shown as a plain WPF message box.
using System.Windows;

namespace DentalConfig
{
    public static class SolverenMessageBox
    {
        public static MessageBoxResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static MessageBoxResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(text, caption, button);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(text, caption, button, image);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(text, caption, button, image, defaultResult);
        }

        /// <summary>
        /// The box shown over <paramref name="owner"/>; without an owner, like the other forms.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return owner == null ? MessageBox.Show(text, caption, button, image) : MessageBox.Show(owner, text, caption, button, image);
        }
    }
}
