/*
 * Builds a long date text from the zero-padded day, the literal " de ", a localized month name, a
 * comma and the year.
 */
using System;

using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class DateTimeToStringConverter
    {
        public static string Convert(DateTime date)
        {
            string FormattedDateString = "";
            // This name is left empty only if no case matches, which cannot happen because Month
            // is always 1 to 12.
            string MonthName = "";

            // Pads single-digit days by hand, so day 5 becomes "05" while day 12 stays "12".
            if (date.Day < 10)
                FormattedDateString += "0";

            FormattedDateString += date.Day.ToString() + " de ";

            // Unlike DateTimeToMonthStringConverter, this uses the month name exactly as stored,
            // without uppercasing its first letter.
            switch (date.Month)
            {
                case 1:
                    MonthName = Strings.Strings.MonthJanuary;
                    break;
                case 2:
                    MonthName = Strings.Strings.MonthFebruary;
                    break;
                case 3:
                    MonthName = Strings.Strings.MonthMarch;
                    break;
                case 4:
                    MonthName = Strings.Strings.MonthApril;
                    break;
                case 5:
                    MonthName = Strings.Strings.MonthMay;
                    break;
                case 6:
                    MonthName = Strings.Strings.MonthJune;
                    break;
                case 7:
                    MonthName = Strings.Strings.MonthJuly;
                    break;
                case 8:
                    MonthName = Strings.Strings.MonthAugust;
                    break;
                case 9:
                    MonthName = Strings.Strings.MonthSeptember;
                    break;
                case 10:
                    MonthName = Strings.Strings.MonthOctober;
                    break;
                case 11:
                    MonthName = Strings.Strings.MonthNovember;
                    break;
                case 12:
                    MonthName = Strings.Strings.MonthDecember;
                    break;
            }

            // Trace: 5 May gives "05 de ", then the MonthMay text, then ", " and the year.
            FormattedDateString += MonthName + ", " + date.Year.ToString();

            return FormattedDateString;
        }
    }
}
