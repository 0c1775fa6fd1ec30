/*
 * Per-month read counts plus totals from JSON, and a computed monthly average.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class ReadingStatistics : BindableObject
	{
		#region Properties

		[JsonProperty(PropertyName = "monthlyReadComicsCount")]
		public List<ReadingStatisticsMonth> MonthlyReadComicsCount { get; set; }

		[JsonIgnore]
		public double MonthlyReadComicsAverage
		{
			get
			{
				int totalReadComics = 0;
				foreach (var stadisticsMonth in MonthlyReadComicsCount)
				{
					totalReadComics += stadisticsMonth.ReadComicsCount;
				}
				return MonthlyReadComicsCount.Count > 0 ? (double)totalReadComics / MonthlyReadComicsCount.Count : 0;
			}
		}

		[JsonProperty(PropertyName = "maxValue")]
		public int MaxValue { get; set; }

		[JsonProperty(PropertyName = "firstReadDate")]
		public double FirstReadDate { get; set; }

		[JsonProperty(PropertyName = "totalRead")]
		public int TotalRead { get; set; }

		[JsonProperty(PropertyName = "readThisYear")]
		public int ReadThisYear { get; set; }

		[JsonProperty(PropertyName = "readThisMonth")]
		public int ReadThisMonth { get; set; }

		#endregion
	}
}
