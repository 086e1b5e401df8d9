using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using DentalConfig;
using DentalDB.DentalObjects.Utils.Comparer;

namespace DentalDB.DentalObjects.Converters
{
    /// <summary>
    /// Gives the (translated) groups that a country or language short name stands under in its
    /// .sort file; a list view shows the entry in each of them.
    /// </summary>
    public class CountryLanguageToGroupNameConverter : IValueConverter
    {
        private readonly CountryLanguageSortFile _file;

        public CountryLanguageToGroupNameConverter(string sortFilePath)
        {
            _file = new CountryLanguageSortFile(sortFilePath);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _file.GroupsOf(value as string).Select(g => ConfigBase.Translation[g]).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
