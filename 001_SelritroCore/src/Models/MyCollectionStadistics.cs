/*
 * Collection counters read from JSON keys.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	/// <summary>
	/// The JsonProperty attribute lets Json.NET fill the private setters during deserialization, so
	/// other code can only read them. The exception is Unread, which stays publicly settable.
	/// </summary>
	public class MyCollectionStadistics
	{
		[JsonProperty(PropertyName = "comics")]
		public int Comics { get; private set; }

		[JsonProperty(PropertyName = "collections")]
		public int Collections { get; private set; }

		[JsonProperty(PropertyName = "incompleteCollections")]
		public int IncompleteCollections { get; private set; }

		[JsonProperty(PropertyName = "oneShots")]
		public int OneShots { get; private set; }

		[JsonProperty(PropertyName = "unread")]
		public int Unread { get; set; }
	}
}
