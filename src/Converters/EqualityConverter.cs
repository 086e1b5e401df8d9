using System;
using System.Windows.Data;

namespace DentalDB.Converters
{
    /// <summary>
    /// Converter that allows simple boolean comparison of two values.
    /// 
    /// Simply compare an aspect of your view model (like the Current element) 
    /// with another simple value (like the Location number of the item) 
    /// and get a result, which can be directly databound to a 
    /// boolean property of the UI (like "IsSelected")
    /// </summary>
    public class EqualityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Any count other than exactly two values yields null rather than a boolean.
            if (values == null || values.Length != 2)
                return null;

            object valueA = values[0];
            object valueB = values[1];

            // This covers two nulls as well as the same instance.
            if (ReferenceEquals(valueA, valueB))
                return true;
            if (valueA == null && valueB != null)
                return false;
            if (valueA != null && valueB == null)
                return false;
            // This uses valueA's Equals, so boxed values of different types, such as int 1 and
            // long 1, compare as unequal.
            return valueA.Equals(valueB);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }

    }
}
