// Replacement for the maker's DentalConfig library (not to be had): a binding converter that
// translates through ConfigBase.Translation.
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalConfig
{
    /// <summary>
    /// Translates its ConverterParameter as a key (a leading "!" is dropped: the bound value is then
    /// ignored); without a parameter it translates the bound value.
    /// </summary>
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = parameter as string;
            if (key == null)
            {
                return ConfigBase.Translation[value as string];
            }
            return ConfigBase.Translation[key.TrimStart('!')];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
