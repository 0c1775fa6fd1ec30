/*
 * Per-rating counts and an average read from JSON, plus a derived total.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class RateStatistics : BindableObject
	{
		#region Properties

		private int[] ratingCounts;
		private double rateAvg;

		[JsonProperty(PropertyName = "ratingCounts")]
		public int[] RatingCounts
		{
			get
			{
				return ratingCounts;
			}
			set
			{
				ratingCounts = value;
				RaisePropertyChanged(nameof(RatingCounts));
				// RateCount is computed from this array, so its name is also passed to
				// RaisePropertyChanged whenever the array is replaced.
				RaisePropertyChanged(nameof(RateCount));
			}
		}

		[JsonProperty(PropertyName = "rate")]
		public double RateAvg
		{
			get { return rateAvg; }
			set
			{
				rateAvg = value;
				RaisePropertyChanged(nameof(RateAvg));
			}
		}

		[JsonIgnore]
		public int RateCount
		{
			// Sums all entries; {1, 0, 4, 2, 3} gives 10. It requires RatingCounts to be non-null,
			// because the loop reads Length.
			get
			{
				int count = 0;
				for (int i = 0; i < ratingCounts.Length; i++)
				{
					count += ratingCounts[i];
				}
				return count;
			}
		}
		#endregion
	}
}
