/*
 * Counts the comics a user who is not unlimited adds to one series in a short burst and, past a
 * threshold, opens a Pro popup at most once an hour. FollowupService creates a single
 * ComicAddedAction on first use and keeps it. That object tracks the current series, the number of
 * comics added and when the burst began. The time of the last popup is read from and written to
 * secure storage, so the hourly limit survives restarts.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.FollowupService))]

namespace Selritro.Core.Services
{
    public class ComicAddedAction
    {
        public const int MIN_COMICS_TO_ADD = 5;

        public const int MIN_MINUTES_TO_SHOW_ALERT = 60;

        public const int MAX_MINUTES_INTERVAL = 10;

        public const string LAST_ADD_ALL_MESSAGE_KEY = "LAST_ADD_ALL_MESSAGE";

        public int CurrentIdSeries { get; set; }

        public int AddedComics { get; set; }

        public DateTime FirstAddDate { get; set; }

        public DateTime LastMessageDate { get; set; }

        public ComicAddedAction()
        {
            // The time is stored as a Unix date number. If nothing is stored, the read gives 0,
            // LastMessageDate stays at DateTime.MinValue and the first popup is not held back.
            var lastDate = DependencyService.Get<ISettingsService>().SecureStoreRead<double>(LAST_ADD_ALL_MESSAGE_KEY);
            if(lastDate > 0)
            {
                LastMessageDate = CommonFunctions.FromUnixDate(lastDate);
            }
        }
    }

    public class FollowupService : IFollowupService
    {
        ComicAddedAction comicAddedAction;

        public async Task<bool> ComicAdded(int idSeries)
        {
            bool showPopup = false;

            if (!CommonSettings.CurrentUserLogged.IsUnlimited)
            {
                if (comicAddedAction == null)
                {
                    comicAddedAction = new ComicAddedAction();
                }

                // The ten-minute window is measured from the burst's first add, not the previous
                // one. On the very first call FirstAddDate is DateTime.MinValue, so tracking
                // always restarts with a count of 1.
                if (comicAddedAction.CurrentIdSeries == idSeries
                    && DateTime.UtcNow.Subtract(comicAddedAction.FirstAddDate).TotalMinutes <= ComicAddedAction.MAX_MINUTES_INTERVAL)
                {
                    comicAddedAction.AddedComics++;
                    // Example: five adds to the same series within ten minutes put the count at 5
                    // on the fifth call, which shows the popup if more than 60 minutes have passed
                    // since the last one. Later adds in the same burst keep the count at or above
                    // 5 but are held back by the hourly check.
                    if (comicAddedAction.AddedComics >= ComicAddedAction.MIN_COMICS_TO_ADD
                        && DateTime.UtcNow.Subtract(comicAddedAction.LastMessageDate).TotalMinutes > ComicAddedAction.MIN_MINUTES_TO_SHOW_ALERT)
                    {
                        showPopup = true;
                        comicAddedAction.LastMessageDate = DateTime.UtcNow;
                        // Saved before the popup opens, so the hourly limit applies even if the
                        // app closes while the popup is showing.
                        DependencyService.Get<ISettingsService>().SecureStoreSave(ComicAddedAction.LAST_ADD_ALL_MESSAGE_KEY, CommonFunctions.ToUnixDate(comicAddedAction.LastMessageDate));

                        await DependencyService.Get<INavigationService>().PushPopupAsync<ProPopupViewModel>(vm =>
                        {
                            vm.Initialize(Common.CommonEnums.ProPopupMessage.AddEntireCollections);
                        });
                    }
                }
                else
                {
                    ResetAddAllProAlertTracking(idSeries);
                }
            }

            return showPopup;
        }

        /// <summary>
        /// Starts a new burst that counts the current add as the first, for the given series and
        /// from now.
        /// </summary>
        private void ResetAddAllProAlertTracking(int idSeries)
        {
            comicAddedAction.CurrentIdSeries = idSeries;
            comicAddedAction.AddedComics = 1;
            comicAddedAction.FirstAddDate = DateTime.UtcNow;
        }
    }
}
