/*
 * Turns a date into the localized name of its month with the first letter uppercased. It picks the
 * matching Strings resource by month number and passes it through
 * UpperInitialStringConverter.Convert; the day and year are ignored.
 */
using System;

namespace Selritro.Core.Converters
{
    public class DateTimeToMonthStringConverter
    {
        /// <summary>
        /// This is a static helper rather than an IValueConverter, so code calls it directly
        /// instead of a binding using it.
        /// </summary>
        public static string Convert(DateTime date)
        {
            // This empty value would only be returned if no case matched, but DateTime.Month is
            // always 1 to 12, so every date hits a case.
            string formattedDateString = "";

            switch (date.Month)
            {
                // Example: a date in March takes case 3 and returns MonthMarch with its first
                // character uppercased.
                case 1:
                    // An empty resource string would make Substring throw inside
                    // UpperInitialStringConverter, while a null one comes back as null.
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthJanuary);
                    break;
                case 2:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthFebruary);
                    break;
                case 3:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthMarch);
                    break;
                case 4:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthApril);
                    break;
                case 5:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthMay);
                    break;
                case 6:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthJune);
                    break;
                case 7:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthJuly);
                    break;
                case 8:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthAugust);
                    break;
                case 9:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthSeptember);
                    break;
                case 10:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthOctober);
                    break;
                case 11:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthNovember);
                    break;
                case 12:
                    formattedDateString = UpperInitialStringConverter.Convert(Strings.Strings.MonthDecember);
                    break;
            }

            return formattedDateString;
        }
    }
}
