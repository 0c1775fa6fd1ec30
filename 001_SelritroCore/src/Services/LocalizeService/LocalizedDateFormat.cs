/*
 * Supplies sets of .NET custom date format patterns for Spanish and English display, one pattern
 * for each granularity from full date down to year alone. The setters are private, so instances
 * come only from the two factory methods, each of which returns a new object.
 */
namespace Selritro.Core.Services.LocalizeService
{
    public class LocalizedDateFormat
    {
        public string Date { get; private set; }
        public string DateLong { get; private set; }
        public string DayMonth { get; private set; }
        public string MonthYear { get; private set; }
        public string MonthYearLong { get; private set; }
        public string Month { get; private set; }
        public string MonthLong { get; private set; }
        public string Year { get; private set; }

        /// <summary>
        /// Text inside single quotes is copied literally, so DateLong and MonthYearLong place the
        /// word de between the parts; month names come from whatever culture formats the date.
        /// </summary>
        public static LocalizedDateFormat Spanish()
        {
            return new LocalizedDateFormat()
            {
                Date = "d MMM yyyy",
                DateLong = "d' de 'MMMM' de 'yyyy",
                DayMonth = "d MMM",
                MonthYear = "MMM yyyy",
                MonthYearLong = "MMMM' de 'yyyy",
                Month = "MMM",
                MonthLong = "MMMM",
                Year = "yyyy"
            };
        }

        /// <summary>
        /// Puts the month before the day, with a comma before the year in Date and DateLong.
        /// </summary>
        public static LocalizedDateFormat English()
        {
            return new LocalizedDateFormat()
            {
                Date = "MMM d, yyyy",
                DateLong = "MMMM d, yyyy",
                DayMonth = "MMM d",
                MonthYear = "MMM yyyy",
                MonthYearLong = "MMMM yyyy",
                Month = "MMM",
                MonthLong = "MMMM",
                Year = "yyyy"
            };
        }
    }
}
