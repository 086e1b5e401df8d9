using System;
using System.Windows.Data;

namespace DentalDB.Converters
{
    /// <summary>
    /// Converts a <see cref="DateTime"/> to an interval name.
    /// </summary>
    public class DateToIntervallConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="DateTime"/> to the name of its interval
        /// (today, this week, last week or older).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Placeholder only; every non-DateTime input returns null before this value is read.
            DateTime xDataValue = DateTime.Now;

            if (value is DateTime)
            {
                xDataValue = (DateTime)value;
            }
            else
            {
                return null;
            }

            DateTime xDateNow = DateTime.Now.Date;
            // Week start follows the current thread culture, so the same date can fall into this
            // week or last week depending on culture.
            DateTime xWeekStart = xDateNow.FirstDayOfTheWeek();
            DateTime xLastWeek = xDateNow.FirstDayOfTheLastWeek();
            // Not read by any of the checks below.
            TimeSpan xYesterday = xDateNow.Subtract(xDataValue);

            // Checks run in order, so a value later than now still counts as today; the following
            // ranges assume earlier checks failed.
            if (xDataValue >= xDateNow)
            {
                return TODAY;
            }
            else if (xDataValue <= xDateNow && xDataValue >= xWeekStart)
            {
                return THIS_WEEK;
            }
            else if (xDataValue < xWeekStart && xDataValue >= xLastWeek)
            {
                return LAST_WEEK;
            }
            else
            {
                return OLDER;
            }
        }

        /// <summary>
        /// Not implemented for this scenario.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Not required
            throw new NotImplementedException();
        }

        /// <summary>
        /// These strings are the values returned to bindings; renaming them changes what any
        /// trigger or grouping compares against.
        /// </summary>
        public const string TODAY = "Today";
        public const string THIS_WEEK = "ThisWeek";
        public const string LAST_WEEK = "LastWeek";
        public const string OLDER = "Older";
    }

}
