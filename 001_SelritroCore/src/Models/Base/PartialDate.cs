/*
 * Represents a date known to year, month or day precision, stored as an integer yyyyMMdd. In the
 * missing parts, 00 marks the lower bound and 99 the upper bound. The integer constructor splits
 * and validates such values, and the three-part constructor builds full dates. ToString and
 * ToDateTime read the precision from which of Month and Day are set. DateTimeNullable supplies the
 * calendar check for full dates.
 */
using System;
using System.Globalization;

namespace Selritro.Core.Models.Base
{
    public class PartialDate
    {
        /// <summary>
        /// The stored yyyyMMdd value, compared and returned as is; for partial dates, its trailing
        /// 00 or 99 parts match UpperLimit.
        /// </summary>
        private int miDate;

        private bool mbUpperLimit;

        private int miYear;

        /// <summary>
        /// Null for year-only dates, in which case Day is null too.
        /// </summary>
        private int? miMonth;

        private int? miDay;

        public int Year => miYear;

        public int? Month => miMonth;

        public int? Day => miDay;

        /// <summary>
        /// Rewrites the stored integer only for partial dates: for year 2000 with month 5, true
        /// gives 20000599 and false gives 20000500. For a full date, only the flag changes.
        /// </summary>
        public bool UpperLimit
        {
            get => mbUpperLimit;
            set
            {
                mbUpperLimit = value;
                if (mbUpperLimit)
                {
                    if (!miDay.HasValue)
                    {
                        if (!miMonth.HasValue)
                        {
                            miDate = miYear * 10000 + 9999;
                        }
                        else
                        {
                            miDate = miYear * 10000 + miMonth.Value * 100 + 99;
                        }
                    }
                }
                else if (!miDay.HasValue)
                {
                    if (!miMonth.HasValue)
                    {
                        miDate = miYear * 10000;
                    }
                    else
                    {
                        miDate = miYear * 10000 + miMonth.Value * 100;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the UTC calendar day, which can differ from the local day near midnight.
        /// </summary>
        public static PartialDate UtcToday 
        { 
            get 
            { 
                DateTime today = DateTime.UtcNow;
                return new PartialDate(today.Year, today.Month, today.Day);
            }
        }

        /// <summary>
        /// Examples: 20000515 is a full date; 20000500 and 20000599 have month precision (lower and
        /// upper bound); 20000000 and 20009999 have year precision. Values such as 20000013,
        /// 20000099 or 20000231 throw.
        /// </summary>
        public PartialDate(int numericDate)
        {
            miDate = numericDate;
            miMonth = null;
            miDay = null;
            int vtYear = numericDate / 10000;
            int vtMonth = (numericDate % 10000) / 100;
            int vtDay = numericDate % 100;
            if (vtMonth >= 1 && vtMonth <= 12)
            {
                miYear = vtYear;
                miMonth = vtMonth;
                if (vtDay == 0 || vtDay == 99)
                {
                    mbUpperLimit = (vtDay == 99);
                    return;
                }
                // The integer's decimal text must have eight digits to be parsed as yyyyMMdd, and
                // the parse also rejects impossible days; a year below 1000 gives fewer digits and
                // is rejected.
                if (DateTimeNullable(numericDate).HasValue)
                {
                    miDay = vtDay;
                    return;
                }
                throw new Exception("Incorrect date format");
            }
            miYear = vtYear;
            if ((vtMonth == 0 && vtDay == 0) || (vtMonth == 99 && vtDay == 99))
            {
                mbUpperLimit = (vtMonth == 99);
                return;
            }
            throw new Exception("Incorrect date format");
        }

        /// <summary>
        /// Any impossible combination, such as day 31 in a 30-day month, throws before the fields
        /// are set.
        /// </summary>
        public PartialDate(int year, int month, int day)
        {
            miDate = year * 10000 + month * 100 + day;
            if (DateTimeNullable(miDate).HasValue)
            {
                miYear = year;
                miMonth = month;
                miDay = day;
                mbUpperLimit = false;
                return;
            }
            throw new Exception("Incorrect date format");
        }

        public int ToInt()
        {
            return miDate;
        }

        /// <summary>
        /// Compares plain integers, so 99 markers sort after every real day: 20000599 is greater
        /// than any day in that month, and 20000500 is less than all of them.
        /// </summary>
        public int CompareTo(DateTime date)
        {
            int num = date.Year * 10000 + date.Month * 100 + date.Day;
            if (miDate < num)
            {
                return -1;
            }
            if (miDate == num)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Full dates use format and month dates use yearMonthFormat; year-only dates return the
        /// plain year digits and ignore cinfo.
        /// </summary>
        public string ToString(string format, string yearMonthFormat, CultureInfo cinfo)
        {
            if (miMonth.HasValue)
            {
                if (miDay.HasValue)
                {
                    DateTime value = new DateTime(miYear, miMonth.Value, miDay.Value);
                    return value.ToString(format, cinfo);
                }
                DateTime value2 = new DateTime(miYear, miMonth.Value, 1);
                return value2.ToString(yearMonthFormat, cinfo);
            }
            return miYear.ToString();
        }

        /// <summary>
        /// Same as the three-argument form, except that year-only dates are formatted through
        /// yearFormat on January 1 of that year.
        /// </summary>
        public string ToString(string dayFormat, string yearMonthFormat, string yearFormat, CultureInfo cinfo)
        {
            if (miMonth.HasValue)
            {
                if (miDay.HasValue)
                {
                    DateTime value = new DateTime(miYear, miMonth.Value, miDay.Value);
                    return value.ToString(dayFormat, cinfo);
                }
                DateTime value2 = new DateTime(miYear, miMonth.Value, 1);
                return value2.ToString(yearMonthFormat, cinfo);
            }
            DateTime value3 = new DateTime(miYear, 1, 1);
            return value3.ToString(yearFormat, cinfo);
        }

        /// <summary>
        /// Lower bounds resolve to the first instant of the month or year, and upper bounds to the
        /// last second, such as 23:59:59 on the last day of the month.
        /// </summary>
        public DateTime ToDateTime()
        {
            if (miMonth.HasValue)
            {
                if (miDay.HasValue)
                {
                    return new DateTime(miYear, miMonth.Value, miDay.Value);
                }
                if (UpperLimit)
                {
                    DateTime dateTime = new DateTime(miYear, miMonth.Value, 1);
                    return dateTime.AddMonths(1).AddSeconds(-1.0);
                }
                return new DateTime(miYear, miMonth.Value, 1);
            }
            if (UpperLimit)
            {
                return new DateTime(miYear, 12, 31, 23, 59, 59);
            }
            return new DateTime(miYear, 1, 1);
        }

        public static PartialDate ParseNullableInt(int? i)
        {
            if (i.HasValue)
            {
                return new PartialDate(i.Value);
            }
            return null;
        }

        /// <summary>
        /// Two nulls are equal, and a null against a value is not. Otherwise the stored integers
        /// are compared, so the upper and lower bound of the same month differ.
        /// </summary>
        public static bool Equals(PartialDate a, int? b)
        {
            if (a == null && !b.HasValue)
            {
                return true;
            }
            if (a == null || !b.HasValue)
            {
                return false;
            }
            return a.ToInt() == b.Value;
        }

        /// <summary>
        /// A DateTime is returned as is; anything else is turned into text, and the text's length
        /// (14, 8 or 6) picks the exact pattern yyyyMMddHHmmss, yyyyMMdd or yyyyMM. Other lengths
        /// and unparsable text give null, and the null provider means the current culture is used.
        /// </summary>
        public static DateTime? DateTimeNullable(object val)
        {
            if (val == null)
            {
                return null;
            }
            if (val is DateTime)
            {
                return (DateTime?)val;
            }
            string text = val.ToString();
            DateTime? result = null;
            string text2 = string.Empty;
            if (text.Length == 14)
            {
                text2 = "yyyyMMddHHmmss";
            }
            else if (text.Length == 8)
            {
                text2 = "yyyyMMdd";
            }
            else if (text.Length == 6)
            {
                text2 = "yyyyMM";
            }
            if (!string.IsNullOrEmpty(text2))
            {
                DateTime result2 = DateTime.UtcNow;
                if (DateTime.TryParseExact(text, text2, null, DateTimeStyles.None, out result2))
                {
                    result = result2;
                }
                else
                {
                    result = null;
                }
            }
            return result;
        }
    }
}
