using System;

namespace DentalDB.Converters
{
    /// <summary>
    /// Custom <see cref="DateTime"/> extension for weeks.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Returns the start date of dt's week.
        /// </summary>
        /// <param name="dt"></param>
        public static DateTime FirstDayOfTheWeek(this DateTime dt)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            DayOfWeek first = culture.DateTimeFormat.FirstDayOfWeek;
            // Days since the culture's first day. Example: Wednesday (3) with Monday first (1)
            // gives 2, so the week starts two days earlier.
            int first_day_of_the_week_number = (int)dt.DayOfWeek - (int)first;

            if (first_day_of_the_week_number < 0)
            {
                // Wraps negatives. Example: Sunday (0) with Monday first (1) gives -1, plus 7 is 6
                // days back.
                first_day_of_the_week_number += 7;
            }

            return dt.AddDays(-first_day_of_the_week_number).Date;
        }

        /// <summary>
        /// Returns the start date of dt's last week.
        /// </summary>
        /// <param name="dt"></param>
        public static DateTime FirstDayOfTheLastWeek(this DateTime dt)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            DayOfWeek first = culture.DateTimeFormat.FirstDayOfWeek;
            int first_day_of_the_week_number = (int)dt.DayOfWeek - (int)first;

            if (first_day_of_the_week_number < 0)
            {
                first_day_of_the_week_number += 7;
            }
            // Steps one day before this week's start, then takes that day's week start, which
            // gives the previous week's first day; the offset computed above is not used.
            return dt.FirstDayOfTheWeek().AddDays(-1).FirstDayOfTheWeek() ;
        }
    }
}
