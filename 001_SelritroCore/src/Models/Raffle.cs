/*
 * Raffle read from JSON, with its winner, comic, start and end dates, and two flags.
 */
using System;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	/// <summary>
	/// The two flags report changes through RaisePropertyChanged. Id, Winner, Comic and the dates
	/// do not.
	/// </summary>
	public class Raffle : BindableObject
	{
		#region Properties

		private bool isParticipating;
		private bool alreadyHasIt;

		[JsonProperty(PropertyName = "id")]
		public int ID { get; set; }

		[JsonProperty(PropertyName = "winner")]
		public UserData Winner { get; set; }

		[JsonProperty(PropertyName = "comic")]
		public CollectionItem Comic { get; set; }

		[JsonProperty(PropertyName = "dateStart")]
		public DateTime DateStart { get; set; }

		[JsonProperty(PropertyName = "dateEnd")]
		public DateTime DateEnd { get; set; }

		[JsonProperty(PropertyName = "isParticipating")]
		public bool IsParticipating
		{
			get { return isParticipating; }
			set
			{
				// For a bool argument, Convert.ToBoolean returns the same value, so the field ends
				// up equal to the assigned value.
				isParticipating = Convert.ToBoolean(value);
				RaisePropertyChanged(nameof(IsParticipating));
			}
		}

		[JsonProperty(PropertyName = "alreadyHasIt")]
		public bool AlreadyHasIt
		{
			get { return alreadyHasIt; }
			set
			{
				alreadyHasIt = Convert.ToBoolean(value);
				RaisePropertyChanged(nameof(AlreadyHasIt));
			}
		}

		#endregion
	}
}
