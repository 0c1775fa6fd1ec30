using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Models.Base;

namespace Selritro.Core.Models
{
	/// <summary>
	/// Extends IEnumerableWithCount of CollectionItem with a "did you mean" hint, a redirected
	/// search term and three facet lists.
	/// </summary>
	public class SearchResult : IEnumerableWithCount<CollectionItem>
	{
		#region Properties

		[JsonProperty(PropertyName = "didYouMean")]
		public string DidYouMean { get; set; }

		[JsonProperty(PropertyName = "redirectedSearchTo")]
		public string RedirectedSearchTo { get; set; }

		/// <summary>
		/// Each facet list holds SearchFilter entries, whose IsSelected flag is kept only in
		/// memory.
		/// </summary>
		[JsonProperty(PropertyName = "facetLang")]
		public List<SearchFilter> FacetLang { get; set; }

		[JsonProperty(PropertyName = "facetPub")]
		public List<SearchFilter> FacetPub { get; set; }

		[JsonProperty(PropertyName = "facetType")]
		public List<SearchFilter> FacetType { get; set; }

		#endregion
	}
}
