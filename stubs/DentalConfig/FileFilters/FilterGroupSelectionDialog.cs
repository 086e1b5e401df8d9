// Replacement for the maker's DentalConfig library (not to be had): the dialog in which the user
// picks the filter groups whose files are taken over.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig.FileFilters
{
    public static class FilterGroupSelectionDialog
    {
        /// <summary>
        /// Offers a check box per group with the number of its files in
        /// <paramref name="optionalPathToCheck"/> (see <see cref="FilterGroup.GetMatchingFiles"/>).
        /// Returns the files of the groups checked, or null when the user cancels.
        /// </summary>
        public static IEnumerable<string> Show(string titleKey, List<FilterGroup> filters, string optionalPathToCheck = null, string optionalFileBaseNameToCheck = null, Window optionalOwner = null)
        {
            var groups = (filters ?? new List<FilterGroup>())
                .Select(group => new { Group = group, Files = group.GetMatchingFiles(optionalPathToCheck, optionalFileBaseNameToCheck) }).ToList();
            var boxes = new List<CheckBox>();
            var panel = new StackPanel();
            foreach (var entry in groups)
            {
                var box = new CheckBox
                {
                    Content = string.Format("{0} ({1})", ConfigBase.Translation[entry.Group.Name], entry.Files.Count),
                    IsChecked = entry.Files.Count > 0,
                    IsEnabled = entry.Files.Count > 0,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                boxes.Add(box);
                panel.Children.Add(box);
            }
            var buttons = new List<object> { ConfigBase.Translation["OK"], ConfigBase.Translation["Cancel"] };
            if (ChoiceWindow.Show(optionalOwner, ConfigBase.Translation[titleKey], null, panel, buttons, false) != 0)
            {
                return null;
            }
            return groups.Where((entry, index) => boxes[index].IsChecked == true)
                .SelectMany(entry => entry.Files).Distinct().ToList();
        }
    }
}
