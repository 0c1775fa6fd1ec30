using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	/// <summary>
	/// Outcome of an authentication step: a success flag and a payment id. Neither property has a
	/// JsonProperty attribute.
	/// </summary>
	public class ScaAuthenticationResult
	{
		public bool Success { get; set; }

		public string PaymentId { get; set; }
	}
}
