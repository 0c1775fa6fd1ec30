/*
 * One month of reading statistics. Date is turned into a DateTime through
 * CommonFunctions.FromUnixDate. That month picks an entry from comma-separated strings in
 * Strings.Strings: month 3 reads index 2. IsDifferent compares two instances field by field.
 * ReadingObjectiveCompletion reads the logged-in user's objective from CommonSettings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class ReadingStatisticsMonth : BindableObject
	{
		#region Properties

		[JsonProperty(PropertyName = "date")]
		public double Date { get; set; }

		[JsonProperty(PropertyName = "readComicsCount")]
		public int ReadComicsCount { get; set; }

		[JsonIgnore]
		public string MonthAbbreviation
		{
			get
			{
				// Expects the abbreviations string to hold one entry per month in calendar order;
				// a shorter list throws for later months.
				return Strings.Strings.MonthAbbreviations.Split(',')[CommonFunctions.FromUnixDate(Date).Month - 1];
			}
		}

		[JsonIgnore]
		public string PrevMonthAbbreviation
		{
			get
			{
				// AddMonths(-1) moves January back to December of the previous year, so the index
				// becomes 11.
				DateTime prevDate = CommonFunctions.FromUnixDate(Date).AddMonths(-1);
				return Strings.Strings.MonthAbbreviations.Split(',')[prevDate.Month - 1].ToLowerInvariant();
			}
		}

		/// <summary>
		/// Capitalized month name and year, e.g. "March 2024", as the progress carousel shows it.
		/// </summary>
		[JsonIgnore]
		public string MonthYear => string.Format("{0} {1}", MonthName(true), CommonFunctions.FromUnixDate(Date).Year);

		[JsonProperty(PropertyName = "differencePrevMonth")]
		public int DifferencePrevMonth { get; set; }

		[JsonProperty(PropertyName = "additionalData")]
		public List<KeyValuePair<string, string>> AdditionalData { get; set; }

		[JsonIgnore]
		public string FormattedDifferencePrevMonth
		{
			get
			{
				// Zero and negative differences give null. A difference of 3 gives "+3 " followed
				// by the lowercased previous-month abbreviation.
				if (DifferencePrevMonth > 0)
				{
					return string.Format("+{0} {1}", DifferencePrevMonth, PrevMonthAbbreviation);
				}
				return null;
			}
		}

		[JsonIgnore]
		public double ReadingObjectiveCompletion { get
			{
				// Returns 0 for an objective of zero or below, avoiding a division by zero.
				// Otherwise 15 read against an objective of 10 gives 1.5, so values above 1 are
				// possible.
				if (CommonSettings.CurrentUserLogged.ReadingObjective <= 0)
				{
					return 0;
				}
				return (double)ReadComicsCount / (double)CommonSettings.CurrentUserLogged.ReadingObjective;
			}
		}

		#endregion

		#region Public functions

		/// <summary>
		/// Matching abbreviation is compared, not year, and DifferencePrevMonth is ignored. Once
		/// these match, AdditionalData is compared pair by pair in order, and both lists must be
		/// non-null.
		/// </summary>
		public bool IsDifferent(ReadingStatisticsMonth newMonth)
		{
			bool different = false;
			if (ReadComicsCount != newMonth.ReadComicsCount || MonthAbbreviation != newMonth.MonthAbbreviation)
			{
				different = true;
			}
			if (!different)
			{
				List<KeyValuePair<string, string>> additionalDataSource = AdditionalData;
				List<KeyValuePair<string, string>> additionalDataUpdated = newMonth.AdditionalData;
				if (additionalDataSource.Count != additionalDataUpdated.Count)
				{
					different = true;
				}
				else
				{
					for (int i = 0; i < additionalDataSource.Count; i++)
					{
						if (additionalDataSource[i].Key != additionalDataUpdated[i].Key || additionalDataSource[i].Value != additionalDataUpdated[i].Value)
						{
							different = true;
							break;
						}
					}
				}
			}
			return different;
		}

		public string MonthName(bool capitalize = false)
			{
				// Picks the capitalized or plain month list, then indexes it with the month minus
				// one.
				var strings = capitalize ? Strings.Strings.MonthsCapitalized : Strings.Strings.Months;
				return strings.Split(',')[CommonFunctions.FromUnixDate(Date).Month - 1];
			}

		#endregion
	}
}
