/*
 * Holds active and last-month raffles as two collections. Assigning either one replaces it and
 * calls RaisePropertyChanged with its name.
 */
using Newtonsoft.Json;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
	public class RaffleList : BindableObject
	{
		#region Properties

		private RangeEnabledObservableCollection<Raffle> activeRaffles;
		private RangeEnabledObservableCollection<Raffle> lastMonthRaffles;

		[JsonProperty(PropertyName = "activeRaffles")]
		public RangeEnabledObservableCollection<Raffle> ActiveRaffles
		{
			get
			{
				return activeRaffles;
			}
			set
			{
				// Adding to or removing from an existing collection does not run this setter. Only
				// assigning a whole new collection does.
				activeRaffles = value;
				RaisePropertyChanged(nameof(ActiveRaffles));
			}
		}

		[JsonProperty(PropertyName = "lastMonthRaffles")]
		public RangeEnabledObservableCollection<Raffle> LastMonthRaffles
		{
			get
			{
				return lastMonthRaffles;
			}
			set
			{
				lastMonthRaffles = value;
				RaisePropertyChanged(nameof(LastMonthRaffles));
			}
		}
		#endregion
	}
}
