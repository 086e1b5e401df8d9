// Replacement for the maker's DentalConfig library (not to be had): a multi message box that also
// lets the user pick one of a list of options.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    public static class MultiMessageBoxWithOptions
    {
        /// <summary>
        /// Shows the translated text, the options and one button per key; returns the button's index
        /// and the option selected.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string textOrKey, MultiMessageBoxOptionsSettings<T> settings, params string[] buttonKeys)
        {
            var list = new ListBox
            {
                ItemsSource = settings.Options,
                ItemTemplate = settings.ItemTemplate,
                SelectionMode = SelectionMode.Single,
                MaxHeight = 300
            };
            int preselected = settings.Preselected.FirstOrDefault(index => index >= 0 && index < settings.Options.Count);
            if (settings.Options.Count > 0 && settings.Preselected.Count > 0)
            {
                list.SelectedIndex = preselected;
            }
            var content = new StackPanel();
            content.Children.Add(new TextBlock { Text = ConfigBase.Translation[settings.TitleKey], Margin = new Thickness(0, 0, 0, 4) });
            content.Children.Add(list);
            int result = ChoiceWindow.Show(null, "", ConfigBase.Translation[textOrKey], content,
                buttonKeys.Select(key => (object)ConfigBase.Translation[key]).ToList(), false);
            T selected = list.SelectedIndex >= 0 ? settings.Options[list.SelectedIndex] : default(T);
            return new MultiMessageBoxWithOptionsResult<T>(result, selected);
        }
    }
}
