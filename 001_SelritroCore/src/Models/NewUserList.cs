/*
 * Body of a user list keyed for JSON, holding title, flags and the comic ids as an int array.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class NewUserList : BindableObject
	{
		#region Properties

		/// <summary>
		/// Nullable, so an object without an id serializes it as null.
		/// </summary>
		[JsonProperty(PropertyName = "id")]
		public int? Id { get; set; }

		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }

		[JsonProperty(PropertyName = "type")]
		public int Type { get; set; }

		[JsonProperty(PropertyName = "isPrivate")]
		public bool IsPrivate { get; set; }

		[JsonProperty(PropertyName = "isRanked")]
		public bool IsRanked { get; set; }

		[JsonProperty(PropertyName = "comics")]
		public int[] Comics { get; set; }

		#endregion
	}
}
