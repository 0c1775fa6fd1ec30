/*
 * Comic entry read from JSON. Only Place, SignaturesList and Hidden pass their own name to
 * RaisePropertyChanged when set; the other properties change silently.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class MyComic : BindableObject
	{
		#region Properties

		private string place;
		private ObservableCollection<Dedication> signaturesList;
		private bool hidden;

		/// <summary>
		/// A separate integer from the "signatures" key. Nothing here keeps it in step with the
		/// length of SignaturesList.
		/// </summary>
		[JsonProperty(PropertyName = "signatures")]
		public int Signatures { get; set; }

		[JsonProperty(PropertyName = "notes")]
		public string Note { get; set; }

		[JsonProperty(PropertyName = "hasNote")]
		public bool HasNote { get; set; }

		[JsonProperty(PropertyName = "place")]
		public string Place
		{
			get
			{
				return place;
			}
			set
			{
				place = value;
				RaisePropertyChanged(nameof(Place));
			}
		}

		/// <summary>
		/// Filled from the "idGrade" key. It is nullable, so a missing or null grade stays null
		/// instead of becoming 0.
		/// </summary>
		[JsonProperty(PropertyName = "idGrade")]
		public int? Grade { get; set; }

		[JsonProperty(PropertyName = "placesList")]
		public ObservableCollection<string> Places { get; set; }

		[JsonProperty(PropertyName = "signaturesList")]
		public ObservableCollection<Dedication> SignaturesList
		{
			get
			{
				return signaturesList;
			}
			set
			{
				signaturesList = value;
				RaisePropertyChanged(nameof(SignaturesList));
			}
		}

		[JsonProperty(PropertyName = "hidden")]
		public bool Hidden
		{
			get { return hidden; }
			set
			{
				hidden = value;
				RaisePropertyChanged(nameof(Hidden));
			}
		}

		#endregion
	}
}
