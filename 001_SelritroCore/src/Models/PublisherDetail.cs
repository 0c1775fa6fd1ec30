/*
 * Extends Publisher with an image and a comic count, plus five collections of CollectionItem.
 */
using Newtonsoft.Json;
using Selritro.Core.Models.Base;

namespace Selritro.Core.Models
{
	public class PublisherDetail : Publisher
	{
		[JsonProperty(PropertyName = "image")]
		public string Image { get; set; }

		[JsonProperty(PropertyName = "comicCount")]
		public int ComicCount { get; set; }

		/// <summary>
		/// Each of the five collections is filled from its own JSON key. A key absent from the
		/// response leaves that property null.
		/// </summary>
		[JsonProperty(PropertyName = "newSeries")]
		public IEnumerableWithCount<CollectionItem> NewSeries { get; set; }

		[JsonProperty(PropertyName = "newOneShots")]
		public IEnumerableWithCount<CollectionItem> NewOneShots { get; set; }

		[JsonProperty(PropertyName = "nextReleases")]
		public IEnumerableWithCount<CollectionItem> NextReleases { get; set; }

		[JsonProperty(PropertyName = "ongoingSeries")]
		public IEnumerableWithCount<CollectionItem> OngoingSeries { get; set; }

		[JsonProperty(PropertyName = "bestSeries")]
		public IEnumerableWithCount<CollectionItem> BestSeries { get; set; }
	}
}
