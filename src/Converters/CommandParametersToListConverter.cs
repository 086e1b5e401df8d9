/*
 * WPF multi-value converter that gives a command a shallow copy of the bound values array as one
 * parameter; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalDB.Converters
{
    public class CommandParametersToListConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
