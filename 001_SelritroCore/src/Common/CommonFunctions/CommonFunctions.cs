/*
 * Static helpers used across the app. They convert between DateTime or DateTimeOffset values and
 * counts of seconds or milliseconds since 1970, and parse compact date strings. They supply
 * localized names for grades, list types and months, format numbers and ISBNs, build redirect
 * links into the site, and convert dp to pixels. The only shared state is two month-name arrays,
 * filled lazily from localized strings on first use. The auto-login link takes its timestamp from
 * GetEpochDateMiliSeconds and hashes it with the refresh token through platform services obtained
 * from DependencyService.
 */
using System;
using System.Net;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Common.CommonFunctions
{
    public static class CommonFunctions
    {
    	/// <summary>
    	/// Cached splits of the comma-separated month strings. They stay null until first requested
    	/// and are then kept for the life of the process.
    	/// </summary>
    	private static string[] months;
        private static string[] monthAbbreviations;

        public static double ToUnixDate(DateTime date)
        {
            // The epoch has DateTimeKind.Unspecified and date is not converted, so the count runs
            // from 1970 in whatever clock date is expressed in. Math.Round rounds midpoints to
            // even: 90.5 seconds gives 90, and 91.5 gives 92.
            return Math.Round((date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds);
        }

		public static DateTime FromUnixDate(double unixTimeStamp)
		{
			// Unix timestamp is seconds past epoch
			DateTime returnValue = new DateTime(1970, 1, 1, 0, 0, 0);
			// Inverse of ToUnixDate. The returned DateTime has Kind Unspecified.
			returnValue = returnValue.AddSeconds(unixTimeStamp);
			return returnValue;
		}

        public static long GetEpochDateSeconds(DateTimeOffset date)
        {
            // UtcDateTime removes any offset first. The cast to long truncates toward zero, so 1.9
            // seconds gives 1.
            return (long)(date.UtcDateTime - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromSeconds(0))).TotalSeconds;
        }

        public static long GetEpochDateMiliSeconds(DateTimeOffset date)
        {
            // Same as GetEpochDateSeconds, but in milliseconds. A DateTime argument, as passed by
            // AutoLoginToSelritro, is converted to DateTimeOffset by its Kind, so DateTime.Now is
            // read as local time.
            return (long)(date.UtcDateTime - new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, TimeSpan.FromSeconds(0))).TotalMilliseconds;
        }

        public static DateTime FromEpochSeconds(long epochSeconds)
        {
            var start = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromSeconds(0));
            // Returns a UTC-kind DateTime, unlike FromUnixDate.
            return start.AddSeconds(epochSeconds).UtcDateTime;
        }

        public static DateTime FromEpochMiliSeconds(long epochMiliSeconds)
        {
            var start = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromSeconds(0));
            return start.AddMilliseconds(epochMiliSeconds).UtcDateTime;
        }

        public static DateTime FromDate(object val)
        {
            return FromDate(val, DateTime.MinValue);
        }


        public static DateTime FromDate(object val, DateTime valueIfNull)
        {
            if (val == null || val is DBNull)
            {
                // Null and DBNull give the fallback, and a DateTime is returned as it is.
                return valueIfNull;
            }
            if (val is DateTime)
            {
                return (DateTime) val;
            }

            string strVal = val.ToString();
            DateTime result = valueIfNull;

            string format = string.Empty;
            // Only the string length picks the format: 8 characters as yyyyMMdd, 6 as yyyyMM (day
            // 1), and 14 as yyyyMMddHHmmss. Any other length returns valueIfNull without parsing.
            switch (strVal.Length)
            {
                case 8: // yyyyMMdd
                    format = "yyyyMMdd";
                    break;

                case 6: // yyyyMM
                    format = "yyyyMM";
                    break;

                case 14: // yyyyMMddHHmmss
                    format = "yyyyMMddHHmmss";
                    break;
            }

            if (!string.IsNullOrEmpty(format))
            {
                // A null provider means the current culture. When the length matches but the text
                // is not a valid date, TryParseExact sets result to DateTime.MinValue, and that is
                // what gets returned instead of valueIfNull.
                DateTime.TryParseExact(strVal, format, null, System.Globalization.DateTimeStyles.None, out result);
            }

            return result;
        }

        public static string GetComicGradeAbbreviation(ComicGrades comicGrade)
        {
             // UnknownComicGrade has no case, so it and any value outside the enum give an empty
             // string.
             string grade = string.Empty;
            switch (comicGrade)
            {
                case ComicGrades.Bad:
                    grade = Strings.Strings.ComicGradeBadAB;
                    break;
                case ComicGrades.Passable:
                    grade = Strings.Strings.ComicGradePassableAB;
                    break;
                case ComicGrades.Good:
                    grade = Strings.Strings.ComicGradeGoodAB;
                    break;
                case ComicGrades.VeryGood:
                    grade = Strings.Strings.ComicGradeVeryGoodAB;
                    break;
                case ComicGrades.AlmosPerfect:
                    grade = Strings.Strings.ComicGradeAlmosPerfectAB;
                    break;
                case ComicGrades.Perfect:
                    grade = Strings.Strings.ComicGradePerfectAB;
                    break;
                case ComicGrades.AlmosNew:
                    grade = Strings.Strings.ComicGradeAlmosNewAB;
                    break;
                case ComicGrades.New:
                    grade = Strings.Strings.ComicGradeNewAB;
                    break;
                case ComicGrades.NewNotUsed:
                    grade = Strings.Strings.ComicGradeNewNotUsedAB;
                    break;
            }
            return grade;
        }

        public static string GetComicGradeName(ComicGrades comicGrade)
        {
            // Unlike the abbreviation lookup, this covers UnknownComicGrade. Only values outside
            // the enum give an empty string.
            string grade = string.Empty;

            switch (comicGrade)
            {
                case ComicGrades.UnknownComicGrade:
                    grade = Strings.Strings.UnknownComicGrade;
                    break;
                case ComicGrades.Bad:
                    grade = Strings.Strings.ComicGradeBad;
                    break;
                case ComicGrades.Passable:
                    grade = Strings.Strings.ComicGradePassable;
                    break;
                case ComicGrades.Good:
                    grade = Strings.Strings.ComicGradeGood;
                    break;
                case ComicGrades.VeryGood:
                    grade = Strings.Strings.ComicGradeVeryGood;
                    break;
                case ComicGrades.AlmosPerfect:
                    grade = Strings.Strings.ComicGradeAlmosPerfect;
                    break;
                case ComicGrades.Perfect:
                    grade = Strings.Strings.ComicGradePerfect;
                    break;
                case ComicGrades.AlmosNew:
                    grade = Strings.Strings.ComicGradeAlmosNew;
                    break;
                case ComicGrades.New:
                    grade = Strings.Strings.ComicGradeNew;
                    break;
                case ComicGrades.NewNotUsed:
                    grade = Strings.Strings.ComicGradeNewNotUsed;
                    break;
            }
            return grade;
        }

        public static string GetListTypeName(ListType listType)
        {
            string type = string.Empty;
            switch (listType)
            {
                case ListType.Personal:
                    type = Strings.Strings.Personal;
                    break;
                case ListType.Crossover:
                    type = Strings.Strings.Crossover;
                    break;
                case ListType.ReadingGuide:
                    type = Strings.Strings.ReadingGuide;
                    break;
            }
            return type;
        }

        public static string GetFormattedNumber(double number, bool abbreviate = true)
        {
            string formattedNumber;

            // Above 5000 the value is shown in thousands with one decimal: 12345 becomes 12.3K,
            // and 5001 becomes 5K. Exactly 5000 stays "5,000" through n0, which groups digits by
            // the current culture.
            if (abbreviate && number > 5000)
            {
                formattedNumber = $"{Math.Round(number/1000, 1)}K";
            }
            else
            {
                formattedNumber = $"{number:n0}";
            }

            return formattedNumber;
        }

        public static string RedirectToSelritro(string url)
        {
            // fid is 1 on iOS and 0 on every other platform. The target URL is passed URL-encoded
            // as ReturnUrl.
            int fid = Device.RuntimePlatform == Device.iOS ? 1 : 0;
            return $"https://www.selritro.example/redirect?fid={fid}&ReturnUrl={WebUtility.UrlEncode(url)}";
        }

        public static string AutoLoginToSelritro(string url, LoginData loginData)
        {
            var systemService = DependencyService.Get<ISystemService>();
            var deviceId = systemService.GetUniqueDeviceId();

            // Dividing the long millisecond count by 1000 is integer division, so the value is
            // already whole seconds before the cast to double, and Math.Round has no fraction left
            // to round.
            int timestamp = (int)Math.Round((double)(CommonFunctions.GetEpochDateMiliSeconds(DateTime.Now) / 1000));
            // The hash input joins the app id, the raw (unencoded) target URL, the refresh token,
            // the device id, the timestamp and the app secret with no separators. Changing the
            // order or any part changes the hash.
            string signature = $"{CommonSettings.SELRITRO_APP_ID}{url}{loginData.RefreshToken}{deviceId}{timestamp}{CommonSettings.SELRITRO_APP_SECRET}";

            var cryptoService = DependencyService.Get<ICryptoService>();
            // The platform ICryptoService computes the MD5-based Base64 value. The query string
            // carries it along with the refresh token and timestamp, but not the secret.
            signature = cryptoService.GetMD5StringBase64(signature);

            int fid = Device.RuntimePlatform == Device.iOS ? 1 : 0;

            return $"https://www.selritro.example/redirect?fid={fid}&rt={loginData.RefreshToken}&h={signature}&ts={timestamp}&ReturnUrl={WebUtility.UrlEncode(url)}";
        }

        public static ListBase GetListHeaderWithSelectedBannerCovers(ListBase list)
        {
            System.Collections.Generic.List<ListSampleComic> selectedSampleComics = null;

            // Lists with more than three sample issues are cut to first, middle and last. With 7
            // issues, indexes 0, 3 and 6 are kept; with 4 issues, indexes 0, 2 and 3. Three or
            // fewer are left as they are, and the passed list is changed in place and returned.
            if (list.SampleIssues.Count > 3)
            {
                selectedSampleComics = new System.Collections.Generic.List<ListSampleComic>();
                selectedSampleComics.Add(list.SampleIssues[0]);
                selectedSampleComics.Add(list.SampleIssues[list.SampleIssues.Count / 2]);
                selectedSampleComics.Add(list.SampleIssues[list.SampleIssues.Count - 1]);
            }

            if (selectedSampleComics != null)
            {
                list.SampleIssues = selectedSampleComics;
            }

            return list;
        }

        public static int GetSeriesComicsSelectedTabIndex(int mode)
        {
            int selectedTabIndex = 0;
            // The integer is cast to SeriesComics. Missing, Owned, Unread and Read map to tabs 1
            // to 4, and any other value maps to tab 0.
            switch ((SeriesComics)mode)
            {
                case SeriesComics.Missing:
                    selectedTabIndex = 1;
                    break;
                case SeriesComics.Owned:
                    selectedTabIndex = 2;
                    break;
                case SeriesComics.Unread:
                    selectedTabIndex = 3;
                    break;
                case SeriesComics.Read:
                    selectedTabIndex = 4;
                    break;
            }
            return selectedTabIndex;
        }

        public static string GetMonth(double date)
        {
            if (months == null)
            {
                months = Strings.Strings.Months.Split(',');
            }
            // date is read as seconds since 1970 through FromUnixDate. Month runs from 1 to 12,
            // hence the minus one, so the localized string needs at least twelve comma-separated
            // names.
            return months[CommonFunctions.FromUnixDate(date).Month-1];
        }

        public static string GetMonthAbbreviation(double date)
        {
            return GetMonthAbbreviation(FromUnixDate(date));
        }

        public static string GetMonthAbbreviation(DateTime date)
        {
            if (monthAbbreviations == null)
            {
                monthAbbreviations = Strings.Strings.MonthAbbreviations.Split(',');
            }
            return monthAbbreviations[date.Month - 1];
        }

        public static string GetFormattedIsbn(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length == 10)
            {
                // Ten characters split 5-2-2-1, so "1234567890" becomes "12345-67-89-0".
                return value.Substring(0, 5) + "-" + value.Substring(5, 2) + "-" + value.Substring(7, 2) + "-" + value.Substring(9, 1);

            }

            if (value.Length == 13)
            {
                // Thirteen characters split 3-1-3-5-1, so "9781234567897" becomes
                // "978-1-234-56789-7".
                return value.Substring(0, 3) + "-" + value.Substring(3, 1) + "-" + value.Substring(4, 3) + "-" + value.Substring(7, 5) + "-" + value.Substring(12, 1);
            }

            if (value.Length == 17)
            {
                // Seventeen or eighteen characters get a hyphen before their last five. Any other
                // length is returned unchanged.
                return value.Substring(0, 12) + "-" + value.Substring(12, 5);
            }

            if (value.Length == 18)
            {
                return value.Substring(0, 13) + "-" + value.Substring(13, 5);
            }

            return value;
        }

        public static float ToPixels(double dp)
        {
            // dp is scaled by CommonSettings.DpiToPixelFactor, and the product is rounded to a
            // whole pixel before the cast to float.
            var value = (float)Math.Round(dp * CommonSettings.DpiToPixelFactor);
            return value;
        }
    }
}
