/*
 * Payment request fields mapped to the JSON keys "idMode", "token" and "pay".
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	public class NewUserPayment
	{
		[JsonProperty(PropertyName = "idMode")]
		public int IdMode { get; set; }

		[JsonProperty(PropertyName = "token")]
		public string Token { get; set; }

		[JsonProperty(PropertyName = "pay")]
		public bool Pay { get; set; }
	}
}
