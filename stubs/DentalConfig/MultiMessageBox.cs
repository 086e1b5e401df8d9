// Replacement for the maker's DentalConfig library (not to be had): a message box with buttons of
// the caller's choice.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalConfig
{
    /// <summary>
    /// Texts and button captions may be translation keys or texts; keys are translated. Each Show
    /// returns the index of the chosen button in the order given, -1 when the box is closed without
    /// a choice.
    /// </summary>
    public static class MultiMessageBox
    {
        public static int Show(string textOrKey, params string[] buttonKeys)
        {
            return Show(null, textOrKey, (Window)null, buttonKeys);
        }

        /// <summary>
        /// The box closes only by one of its buttons, so the index is always one of the list.
        /// </summary>
        public static int Show(string textOrKey, Window owner, List<string> buttonKeys)
        {
            IList<object> buttons = buttonKeys.Select(key => (object)ConfigBase.Translation[key]).ToList();
            return ChoiceWindow.Show(owner, "", ConfigBase.Translation[textOrKey], null, buttons, false, true);
        }

        public static int Show(string titleKey, string textOrKey, Window owner, params string[] buttonKeys)
        {
            string title = titleKey == null ? "" : ConfigBase.Translation[titleKey];
            IList<object> buttons = buttonKeys.Select(key => (object)ConfigBase.Translation[key]).ToList();
            return ChoiceWindow.Show(owner, title, ConfigBase.Translation[textOrKey], null, buttons, false);
        }

        /// <summary>
        /// One large button per item, with its icon, name and description, one under the other.
        /// </summary>
        public static int Show(string textOrKey, IList<MultiMessageBoxItemData> items)
        {
            IList<object> buttons = items.Select(item => (object)CreateItemContent(item)).ToList();
            return ChoiceWindow.Show(null, "", ConfigBase.Translation[textOrKey], null, buttons, true);
        }

        private static UIElement CreateItemContent(MultiMessageBoxItemData item)
        {
            var content = new DockPanel();
            if (item.Icon != null)
            {
                var image = new Image { Source = item.Icon, Width = 32, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
                DockPanel.SetDock(image, Dock.Left);
                content.Children.Add(image);
            }
            var texts = new StackPanel();
            texts.Children.Add(new TextBlock { Text = item.Name, FontWeight = FontWeights.Bold });
            if (!string.IsNullOrEmpty(item.Description))
            {
                texts.Children.Add(new TextBlock { Text = item.Description, Foreground = Brushes.DimGray, TextWrapping = TextWrapping.Wrap });
            }
            content.Children.Add(texts);
            return content;
        }
    }
}
