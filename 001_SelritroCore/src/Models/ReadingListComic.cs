/*
 * Reading-list comic read from mostly lowercase JSON keys. Only Rate and IsSelected call
 * RaisePropertyChanged when set.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class ReadingListComic : BindableObject
	{
		#region Properties

		bool isSelected;
		int rate;

		[JsonProperty(PropertyName = "idedition")]
		public int IdEdition { get; set; }

		[JsonProperty(PropertyName = "idcomic")]
		public int IdComic { get; set; }

		[JsonProperty(PropertyName = "issueNumber")]
		public string IssueNumber { get; set; }

		[JsonProperty(PropertyName = "readorder")]
		public int ReadOrder { get; set; }

		[JsonProperty(PropertyName = "pending")]
		public int Pending { get; set; }

		[JsonProperty(PropertyName = "title")]
		public string Title { get; set; }

		[JsonProperty(PropertyName = "image")]
		public string Image { get; set; }

		[JsonProperty(PropertyName = "isreviewed")]
		public bool IsReviewed { get; set; }

		[JsonProperty(PropertyName = "pegi")]
		public int Pegi { get; set; }

		[JsonProperty(PropertyName = "rate")]
		public int Rate
		{
			get { return rate; }
			set
			{
				rate = value;
				RaisePropertyChanged(nameof(Rate));
			}
		}

		/// <summary>
		/// JsonIgnore keeps the selection flag out of serialization. It exists only while the
		/// object lives and starts false after deserialization.
		/// </summary>
		[JsonIgnore]
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
				RaisePropertyChanged(nameof(IsSelected));
			}
		}

		#endregion
	}
}
