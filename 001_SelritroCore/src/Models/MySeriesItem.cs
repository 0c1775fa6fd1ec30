/*
 * Series row read from JSON, plus a derived ownership ratio that is never serialized.
 */
using System;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	public class MySeriesItem
	{
		#region Properties

		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "typeId")]
		public int TypeId { get; set; }

		[JsonProperty(PropertyName = "image")]
		public string Image { get; set; }

		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }

		[JsonProperty(PropertyName = "ownedCount")]
		public int OwnedCount { get; set; }

		[JsonProperty(PropertyName = "issuesCount")]
		public int IssuesCount { get; set; }

		[JsonProperty(PropertyName = "status")]
		public int Status { get; set; }

		[JsonProperty(PropertyName = "pegi")]
		public int Pegi { get; set; }

		[JsonIgnore]
		public double PercentOwned
		{
			get
			{
				double percentOwned = 0;
				// When the issue count is zero, this branch is skipped and the result is 1.
				if (IssuesCount > 0)
				{
					// Both operands are cast to double before dividing, so 3/7 does not truncate
					// to integer 0.
					var owned = (double)OwnedCount;
					var issues = (double)IssuesCount;
					percentOwned = Math.Round(owned / issues, 2);
				}
				else
				{
					percentOwned = 1;
				}
				return percentOwned;
			}
		}

		#endregion
	}
}
