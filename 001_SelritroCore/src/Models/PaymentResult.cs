using Newtonsoft.Json;
using Selritro.Core.Common;

namespace Selritro.Core.Models
{
	/// <summary>
	/// Generic result envelope. It carries status, error code, message and action URL, and the JSON
	/// "data" key is deserialized into the caller's type T.
	/// </summary>
	public class PaymentResult<T>
	{
		[JsonProperty(PropertyName = "status")]
		public CommonEnums.PaymentStatus Status { get; set; }

		[JsonProperty(PropertyName = "errorCode")]
		public int ErrorCode { get; set; }

		[JsonProperty(PropertyName = "errorMessage")]
		public string ErrorMessage { get; set; }

		[JsonProperty(PropertyName = "actionUrl")]
		public string ActionUrl { get; set; }

		[JsonProperty(PropertyName = "data")]
		public T Data { get; set; }
	}
}
