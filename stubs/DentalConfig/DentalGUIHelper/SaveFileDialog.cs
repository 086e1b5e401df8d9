// Replacement for the maker's DentalGUIHelper library (part of DentalConfig, not to be had): the
// save file dialog, shown over the program's active window.
using System.Linq;
using System.Windows;

namespace DentalGUIHelper
{
    public class SaveFileDialog
    {
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The suggested name; after ShowDialog returned true, the full path chosen.
        /// </summary>
        public string FileName { get; set; }

        public string DefaultExt { get; set; }

        public string Filter { get; set; }

        public bool AddExtension { get; set; } = true;

        public bool OverwritePrompt { get; set; } = true;

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = InitialDirectory ?? "",
                FileName = FileName ?? "",
                DefaultExt = DefaultExt ?? "",
                Filter = Filter ?? "",
                AddExtension = AddExtension,
                OverwritePrompt = OverwritePrompt
            };
            Window owner = Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            bool? result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
            if (result == true)
            {
                FileName = dialog.FileName;
            }
            return result;
        }
    }
}
