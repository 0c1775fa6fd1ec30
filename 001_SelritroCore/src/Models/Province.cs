/*
 * Province record, with country, province and zone ids and a name, read from JSON keys.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	public class Province
	{
		[JsonProperty(PropertyName = "idCountry")]
		public int IdCountry { get; set; }

		[JsonProperty(PropertyName = "idProvince")]
		public int IdProvince { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "idZone")]
		public int IdZone { get; set; }
	}
}
