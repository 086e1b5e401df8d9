// Replacement for the maker's DentalConfig library (not to be had): an entry of a multi message box
// shown as a large button.
using System.Windows.Media.Imaging;

namespace DentalConfig
{
    public class MultiMessageBoxItemData
    {
        public MultiMessageBoxItemData(string name, string description, BitmapSource icon)
        {
            Name = name;
            Description = description;
            Icon = icon;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public BitmapSource Icon { get; private set; }
    }
}
