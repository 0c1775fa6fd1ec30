using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	/// <summary>
	/// Adds script, drawing and publishing averages to the inherited counts, average and RateCount.
	/// These three are plain properties without change notification.
	/// </summary>
	public class SerieRateStatistics : RateStatistics
	{
		#region Properties

		[JsonProperty(PropertyName = "rateScript")]
		public double RateScriptAvg { get; set; }

		[JsonProperty(PropertyName = "rateDrawing")]
		public double RateDrawingAvg { get; set; }

		[JsonProperty(PropertyName = "ratePublishing")]
		public double RatePublishingAvg { get; set; }

		#endregion
	}
}
