/*
 * Opens modal screens for marking a comic as read or rating a series and returns the user's result
 * through a callback. Each public method first subscribes to the MessagingCenter message that the
 * modal's view model sends ("readComic" or "ratedSeries"), then pushes that modal with the header
 * set on its view model. The subscription removes itself when the first message arrives. The
 * callback therefore runs at most once per subscription, and only for a non-null response.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.ComicService))]

namespace Selritro.Core.Services
{
    public class ComicService : IComicService
    {
        private readonly INavigationService navigationService;

        public ComicService()
        {
            navigationService = DependencyService.Get<INavigationService>();
        }

        #region Mark read

        public async Task MarkRead(ComicReadHeader header, Action<ComicReadResponse> callback)
        {
            // Subscribing before the push means the handler is already registered when the modal
            // sends its result.
            SubscribeToMessage<MarkReadViewModel, ComicReadResponse>("readComic", callback);

            await navigationService.PushModalAsync<MarkReadViewModel>(vm =>
            {
                vm.ComicReadHeader = header;
            });
        }

        #endregion

        #region Rate

        public async Task RateSeries(SeriesRateHeader header, Action<SeriesRateResponse> callback)
        {
            SubscribeToMessage<RateSeriesViewModel, SeriesRateResponse>("ratedSeries", callback);

            await navigationService.PushModalAsync<RateSeriesViewModel>(vm =>
            {
                vm.Header = header;
            });
        }

        #endregion

        #region Messaging subscription

        /// <summary>
        /// TSender limits matching to messages sent by that view model type; this service instance
        /// is the subscriber key used for unsubscribing.
        /// </summary>
        private void SubscribeToMessage<TSender, TResponse>(string message, Action<TResponse> callback)
            where TSender : class, IViewModel
        {
            MessagingCenter.Subscribe<TSender, TResponse>(this, message, (TSender sender, TResponse response) =>
            {
                if (response != null)
                {
                    callback?.Invoke(response);
                }

                // Unsubscribes even when the response is null, so a modal that closes without a
                // result still removes the handler.
                MessagingCenter.Unsubscribe<TSender, TResponse>(this, message);
            });
        }

        #endregion
    }

}
