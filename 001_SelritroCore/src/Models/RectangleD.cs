/*
 * Rectangle of doubles read from "x", "y", "width" and "height".
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	public class RectangleD
	{
		[JsonProperty(PropertyName = "x")]
		public double X { get; set; }

		[JsonProperty(PropertyName = "y")]
		public double Y { get; set; }

		[JsonProperty(PropertyName = "width")]
		public double Width { get; set; }

		[JsonProperty(PropertyName = "height")]
		public double Height { get; set; }
	}
}
