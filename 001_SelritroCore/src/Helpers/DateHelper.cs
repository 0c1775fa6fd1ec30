/*
 * Formats dates for display with the patterns in CurrentFormat, which LocalizeHelper fills in.
 * Every formatting method dereferences that property, so the locale must be set before first use.
 * Methods with Local in their name convert from UTC to the device time zone first. Epoch overloads
 * convert seconds through CommonFunctions and delegate to the DateTime forms. LocalFriendlyDate
 * produces relative strings, and FriendlyReleaseDate renders PartialDate values at the precision
 * they store.
 */
using System;
using System.Globalization;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;

namespace Selritro.Core.Helpers
{
    public class DateHelper
    {
        /// <summary>
        /// Holds no format until something assigns it, as LocalizeHelper.UpdateLocale does.
        /// </summary>
        public static Services.LocalizeService.LocalizedDateFormat CurrentFormat { get; set; }

        public static string ToDate(DateTime date)
        {
            return date.ToString(CurrentFormat.Date);
        }

        /// <summary>
        /// With ignoreCurrentYear, a date that falls in the current local year is shown as day and
        /// month only; otherwise the full date pattern is used.
        /// </summary>
        public static string ToLocalDate(DateTime date, bool ignoreCurrentYear = false)
        {
            DateTime localDateTime = Local(date);

            if (ignoreCurrentYear)
            {
                if (localDateTime.Year == DateTime.Now.Year)
                {
                    return ToDayMonth(localDateTime);
                }
            }

            return ToDate(localDateTime);
        }

        public static string ToLocalDate(double epochSeconds, bool ignoreCurrentYear = false)
        {
            // The cast to long drops any fractional seconds before conversion.
            return ToLocalDate(CommonFunctions.FromEpochSeconds((long)epochSeconds), ignoreCurrentYear);
        }

        /// <summary>
        /// Unlike ToLocalDate, the conversion happens only when Kind is Utc; dates of any other
        /// kind are formatted as given.
        /// </summary>
        public static string ToLocalDateLong(DateTime date)
        {
            return FormatUtcDateToLocal(date, CurrentFormat.DateLong);
        }

        public static string ToDayMonth(DateTime date)
        {
            return date.ToString(CurrentFormat.DayMonth);
        }

        public static string ToLocalDayMonth(DateTime date)
        {
            return FormatUtcDateToLocal(date, CurrentFormat.DayMonth);
        }

        public static string ToMonthYearLong(DateTime date)
        {
            return date.ToString(CurrentFormat.MonthYearLong);
        }

        public static string ToMonthYearLong(double epochSeconds)
        {
            return ToMonthYearLong(CommonFunctions.FromEpochSeconds((long)epochSeconds));
        }

        public static string ToMonth(DateTime date)
        {
            // Keeps the first three characters of the formatted month, so the Month pattern must
            // produce at least three characters or Substring throws.
            return date.ToString(CurrentFormat.Month).Substring(0, 3);
            
        }

        public static string ToMonthLong(DateTime date)
        {
            return date.ToString(CurrentFormat.MonthLong);
        }

        public static string LocalFriendlyDate(double epochSeconcs, bool ignoreAfterWeek = false)
        {
            return LocalFriendlyDate(CommonFunctions.FromEpochSeconds((long)epochSeconcs), ignoreAfterWeek);
        }

        /// <summary>
        /// The gap is taken as an absolute value, so future dates are treated like past ones. For
        /// example, 5.7 hours gives the hours string with 5, and 30 hours gives the days string
        /// with 1. From seven days on, the method returns null when ignoreAfterWeek is set.
        /// Otherwise it returns the lower-cased day and month within the current year, or the
        /// lower-cased full date for other years.
        /// </summary>
        public static string LocalFriendlyDate(DateTime date, bool ignoreAfterWeek = false)
        {
            DateTime localDate = Local(date);
            DateTime localDateNow = Local(DateTime.UtcNow);

            double timedifference = Math.Abs(localDateNow.Subtract(localDate).TotalHours);

            if (timedifference < 1)
            {
                return Strings.Strings.FriendlyDate_Now;
            }
            else if (timedifference < 24)
            {
                return string.Format(Strings.Strings.FriendlyDate_Hours, (int)Math.Floor(timedifference));
            }
            else if (timedifference < 24 * 7)
            {
                return string.Format(Strings.Strings.FriendlyDate_Days, (int)Math.Floor(timedifference / 24.0));
            }

            if (ignoreAfterWeek)
            {
                return null;
            }
            else
            {
                if (localDateNow.Year == localDate.Year)
                {
                    return ToDayMonth(localDate).ToLower();
                }

                return ToDate(localDate).ToLower();
            }
        }

        public static string FriendlyReleaseDate(int partialDate, bool fullFormat = false)
        {
            return FriendlyReleaseDate(new PartialDate(partialDate), fullFormat);
        }

        /// <summary>
        /// fullFormat uses the long day pattern or the long month-year pattern, or the bare year
        /// for year-only dates. Otherwise, dates outside the current local year keep the year in
        /// their pattern. Dates inside it drop the year, and month-only dates fall back to the
        /// Month pattern.
        /// </summary>
        public static string FriendlyReleaseDate(PartialDate date, bool fullFormat = false)
        {
            if (fullFormat)
            {
                return date.ToString(CurrentFormat.DateLong, CurrentFormat.MonthYearLong, CultureInfo.CurrentCulture);
            }
            else if (date.Year != DateTime.Today.Year)
            {
                return date.ToString(CurrentFormat.Date, CurrentFormat.MonthYear, CurrentFormat.Year, CultureInfo.CurrentCulture);
            }

            return date.ToString(CurrentFormat.DayMonth, CurrentFormat.Month, CurrentFormat.Year, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Unspecified kinds are treated as UTC; ConvertTimeFromUtc throws ArgumentException for a
        /// date whose Kind is Local.
        /// </summary>
        private static DateTime Local(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(date, TimeZoneInfo.Local);
        }

        private static string FormatUtcDateToLocal(DateTime date, string format)
        {
            if (date.Kind == DateTimeKind.Utc)
            {
                return TimeZoneInfo.ConvertTimeFromUtc(date, TimeZoneInfo.Local).ToString(format);
            }

            return date.ToString(format);
        }
    }
}
