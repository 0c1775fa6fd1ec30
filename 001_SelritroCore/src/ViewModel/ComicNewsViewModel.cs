/*
 * Shows the comic news feed and a list of publishers to filter it by. Preload fetches the news and
 * the publisher filters only while ComicNews is empty, and Load copies both into the bound lists,
 * so later visits reuse the first result. Tapping a publisher, a section's see-more or a comic
 * pushes another screen, guarded by IsSilentlyBusy. The settings command opens a web page.
 */
namespace Selritro.Core.ViewModel
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common;
    using Common.CommonEnums;
    using Common.CommonFunctions;
    using Common.Exceptions;
    using Selritro.Core.Models;
    using Selritro.Core.Models.Enums;
    using Selritro.Core.Models.Base;
    using Selritro.Core.Services;
    using Selritro.Core.Strings;
    using ViewModel.Base;
    using Xamarin.Forms;

    public class ComicNewsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        // Preload data
        private List<CollectionHeader> preloadNews;
        /// <summary>
        /// Together with preloadNews, holds the API results from Preload until Load copies them;
        /// neither field is cleared afterwards.
        /// </summary>
        private List<Publisher> preloadPublishers;

        // Data
        private List<CollectionHeader> comicNews;
        /// <summary>
        /// Kept as the base Category type, which is the parameter type of FilterNewsCommand.
        /// </summary>
        private List<Category> publishers;

        public ComicNewsViewModel() : base()
        {
            // Starting with an empty list makes the first Preload fetch, since Preload only
            // fetches while ComicNews is null or empty.
            comicNews = new List<CollectionHeader>();

            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Commands

        public Command<Category> FilterNewsCommand { get; private set; }

        public Command<CollectionItem> ItemSelectedCommand { get; private set; }

        public Command<CollectionHeader> SeeMoreCommand { get; private set; }

        public Command NewsSettingsCommand { get; private set; }

        #endregion

        #region Properties

        public List<CollectionHeader> ComicNews
        {
            get => comicNews;
            private set
            {
                comicNews = value;
                RaisePropertyChanged("ComicNews");
            }
        }

        public List<Category> Publishers
        {
            get => publishers;
            private set
            {
                publishers = value;
                RaisePropertyChanged("Publishers");
            }
        }

        #endregion

        #region Methods

        public override async Task<bool> Preload(bool refresh)
        {
            // For example, on a first visit ComicNews holds 0 items, so both lists are fetched and
            // success depends only on the news. On later visits the news is already set, and the
            // method returns true without making a request.
            if (ComicNews == null || ComicNews.Count == 0)
            {
                IsBusy = true;

                await ExecuteAndWaitForLoad(async () => 
                {
                    preloadNews = await WebApiProvider.GetComicNewsAsync();
                    preloadPublishers = await WebApiProvider.GetComicNewsFiltersAsync();
                });

                return preloadNews != null;
            }
            
            return true;
        }

        public override void Load()
        {
            // Uses the same emptiness test as Preload, so data is copied only when Preload has
            // just fetched; otherwise only the menu and analytics steps run.
            if (ComicNews == null || ComicNews.Count == 0)
            {
                // If the news fetch returned an empty list, ComicNews stays empty and the next
                // visit fetches again.
                ComicNews = preloadNews;

                // Where we need to convert Publisher (child class) to Category (parent)
                List<Category> categories = new List<Category>();
                // The publisher fetch may return null while the news fetch succeeded.
                foreach(var i in preloadPublishers ?? new List<Publisher>())
                {
                    // Only Id and Name carry over; any other Publisher data is dropped.
                    categories.Add(new Category { Id = i.Id, Name = i.Name });
                }

                Publishers = categories;
                IsBusy = false;
            }

            EnableMasterMenu(false);

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>()
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ComicNews }
            });
        }

        private void InitializeCommands()
        {
            FilterNewsCommand = new Command<Category>(async (Category selectedPublisher) => 
                await FilterNewsCommandExecute(selectedPublisher));

            ItemSelectedCommand = new Command<CollectionItem>(async (seletedItem) => 
                await SelectedItemCommandExecute(seletedItem));

            SeeMoreCommand = new Command<CollectionHeader>(async (seletedHeader) => 
                await SeeMoreCommandExecute(seletedHeader));

            NewsSettingsCommand = new Command(async () => 
                await NewsSettingsCommandExecute());
        }

        private async Task FilterNewsCommandExecute(Category selectedPublisher)
        {
            // Ignores taps while another navigation from this screen is still being awaited.
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            // The publisher page's header reuses the publisher's id and name, with the News text
            // as its description.
            CollectionHeader headerFilter = new CollectionHeader 
            {
                Id = selectedPublisher.Id,
                Name = selectedPublisher.Name,
                Description = Strings.News,
                ShowTitle = true,
                ShowExtendedHeader = true
            };

            await NavigationService.PushAsync<GenericCollectionItemListViewModel>(vm =>
            {
                vm.Initialize(headerFilter, TypeGenericCollectionSource.PublisherNews, null);
                vm.ForceLoad = true;
            });

            // Logged with no parameters, only after the navigation has returned.
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.FilterNews, null);

            IsSilentlyBusy = false;
        }

        private async Task SeeMoreCommandExecute(CollectionHeader selectedHeader)
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;            
            await NavigationService.PushAsync<GenericCollectionItemListViewModel>(vm =>
            {
                vm.Initialize(selectedHeader, TypeGenericCollectionSource.ComicNews, null);
                vm.ForceLoad = true;
            });
            IsSilentlyBusy = false;
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
            {
                vm.ComicHeader = selectedItem;
                vm.ForceLoad = true;
            });
            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Builds an auto-login address for the web language settings from the stored login data
        /// and passes it to OpenUrl. Unlike the other commands it has no IsSilentlyBusy guard, so
        /// repeated taps each call OpenUrl.
        /// </summary>
        private async Task NewsSettingsCommandExecute()
        {
            string url = CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_LANGUAGE_SETTINGS, CommonSettings.LoginData);
            await OpenUrl(url);
        }
        #endregion
    }
}
