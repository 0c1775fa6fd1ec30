using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	/// <summary>
	/// Search facet entry with key, label and count. Only the JSON-ignored IsSelected reports
	/// changes, and it starts false after deserialization.
	/// </summary>
	public class SearchFilter : BindableObject
	{
		#region Properties

		private bool isSelected;

		[JsonProperty(PropertyName = "key")]
		public string Key { get; set; }

		[JsonProperty(PropertyName = "label")]
		public string Label { get; set; }

		[JsonProperty(PropertyName = "count")]
		public int Count { get; set; }

		[JsonIgnore]
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				RaisePropertyChanged(nameof(IsSelected));
			}
		}

		#endregion
	}
}
