/*
 * Shows the shops selling one comic, loaded in two phases. Preload fetches the shops for ComicId
 * from the web API into a buffer, and Load then publishes that buffer as Shops, clears it, ends
 * the busy state and logs a navigation analytics event. Selecting a shop opens its buy URL and
 * logs a visit event. ClearBindingContext sets ForceLoad and nulls Shops.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
namespace Selritro.Core.ViewModel
{
	public class BuyComicViewModel : ViewModelBase
	{
		/// <summary>
		/// Must be set before Preload runs, because it is the id passed to GetComicShopsAsync.
		/// </summary>
		public int ComicId;

		/// <summary>
		/// Holds the fetched list between Preload and Load; Load hands it to Shops and then drops
		/// it.
		/// </summary>
		private List<ComicOnSale> preloadData;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        List<ComicOnSale> shops;
        public List<ComicOnSale> Shops
        {
            get => shops;
            set
            {
                shops = value;
                RaisePropertyChanged(nameof(Shops));
                // IsEmpty is derived from shops, so it has to be re-announced whenever the list is
                // replaced.
                RaisePropertyChanged(nameof(IsEmpty));
            }
        }

        /// <summary>
        /// A null list (not loaded yet, or cleared) gives false, so only a loaded list with zero
        /// shops counts as empty.
        /// </summary>
        public bool IsEmpty => shops != null && shops.Count == 0;

        public Command<ComicOnSale> ItemSelectedCommand { get; private set; }

        public BuyComicViewModel()
		{
            this.firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
		}

		public override void ClearBindingContext()
		{
			ForceLoad = true;

			this.Shops = null;
		}

		public override async Task<bool> Preload(bool refresh)
		{
			IsBusy = true;

			await ExecuteAndWaitForLoad(async () =>
			{
				preloadData = await this.WebApiProvider.GetComicShopsAsync(this.ComicId);
			});

			// A null result from the fetch makes Preload report failure.
			return preloadData != null;
		}

		public override void Load()
		{
			Shops = preloadData;

			this.preloadData = null;

			IsBusy = false;

            this.firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate,
                new Dictionary<string, string>
                {
                    {FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ComicShopList}
                });
      }

        void InitializeCommands()
        {
            ItemSelectedCommand = new Command<ComicOnSale>(async (i) => { await ItemSelectedCommandExecute(i); });
        }

        async Task ItemSelectedCommandExecute(ComicOnSale selectedItem)
        {
            // The tap is ignored while IsSilentlyBusy is true, and the analytics event is logged
            // only after OpenUrl has completed.
            if (!this.IsSilentlyBusy)
            {
                await OpenUrl(selectedItem.BuyUrl);
                this.firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.VisitExternalReview, null);
            }
        }
    }
}
