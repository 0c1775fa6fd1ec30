/*
 * Review record from JSON. The id is a string, CreatedAt is a numeric double rather than a
 * DateTime, and RelatedId is a plain integer.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
	public class Review
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "userId")]
		public int UserId { get; set; }

		[JsonProperty(PropertyName = "relatedId")]
		public int RelatedId { get; set; }

		[JsonProperty(PropertyName = "username")]
		public string UserName { get; set; }

		[JsonProperty(PropertyName = "userAvatar")]
		public string UserAvatar { get; set; }

		[JsonProperty(PropertyName = "rate")]
		public int Rate { get; set; }

		[JsonProperty(PropertyName = "comment")]
		public string Comment { get; set; }

		[JsonProperty(PropertyName = "createdAt")]
		public double CreatedAt { get; set; }

		[JsonProperty(PropertyName = "issueNumber")]
		public string IssueNumber { get; set; }
	}
}
