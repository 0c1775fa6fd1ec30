/*
 * Series entry read from JSON. Each of its three properties reports its own name to
 * RaisePropertyChanged on every assignment.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class MySerie : BindableObject
	{
		#region Properties

		private bool collecting;
		/// <summary>
		/// Has no access modifier, so the field is private by default.
		/// </summary>
		double? startAt;
		private bool hidden;

		[JsonProperty(PropertyName = "collecting")]
		public bool Collecting
		{
			get
			{
				return collecting;
			}
			set
			{
				collecting = value;
				RaisePropertyChanged(nameof(Collecting));
			}
		}

		[JsonProperty(PropertyName = "startAt")]
		public double? StartAt
		{
			// Returns the field unchanged, which is null when no value has been set.
			get
			{
				if (startAt.HasValue)
				{
					return startAt.Value;
				}
				return null;
			}
			set
			{
				startAt = value;
				RaisePropertyChanged(nameof(StartAt));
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
