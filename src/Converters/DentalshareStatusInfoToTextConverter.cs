/*
 * Turns a bound status-info string into its translated text through the helper's lookup. A null or
 * non-string value yields null, and edits never flow back because ConvertBack returns
 * Binding.DoNothing.
 */
using System;
using System.Windows.Data;
using DBDentalShareConnector;
namespace DentalDB.Converters
{
    public class DentalshareStatusInfoToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var statusInfo = value as string;
            if (statusInfo == null)
                return null;
            return DentalShareHelper.GetTranslationFromStatusInfo(statusInfo);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
