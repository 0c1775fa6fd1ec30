/*
 * Shows the editions a given author has with a given publisher, loaded page by page from the web
 * API. Initialize must run first to store the author and publisher. Preload then fetches the first
 * page, and Load turns it into the Editions collection. LoadMoreItemsCommand appends further pages
 * while the server reports more. Taps open an edition's comic list, a single comic, or the
 * publisher page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Providers;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Strings = Selritro.Core.Strings.Strings;

namespace Selritro.Core.ViewModel
{
    public class AuthorPublisherEditionsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        #region PrivateProperties
        private int page = 1;
        /// <summary>
        /// Holds the first page between Preload and Load. Load reads it without a null check, so it
        /// must run only after Preload returned true, and it clears the field afterwards.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;

        private RangeEnabledObservableCollection<CollectionItem> editions;

        private Author header;
        private Publisher publisher;

        /// <summary>
        /// Taken from each response. Once it is false, LoadMoreItemsCommand does nothing.
        /// </summary>
        private bool morePages;
        #endregion

        #region PublicProperties
        public RangeEnabledObservableCollection<CollectionItem> Editions
        {
            get => editions;
            private set
            {
                editions = value;
                RaisePropertyChanged(nameof(Editions));
            }
        }

        /// <summary>
        /// Set once in Initialize and raises no change notification.
        /// </summary>
        public string AuthorName { get; private set; }
        #endregion

        #region CommandProperties
        public Command LoadMoreItemsCommand { get; private set; }
        public Command<CollectionItem> SelectedItemCommand { get; private set; }
        public Command NavigateToPublisherCommand { get; private set; }
        #endregion

        #region Constructor
        public AuthorPublisherEditionsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
        }
        #endregion

        #region PublicMethods
        /// <summary>
        /// Stores the author and publisher whose ids every request uses. The publisher name becomes
        /// the page title.
        /// </summary>
        public void Initialize(Author author, Publisher pub)
        {
            header = author;

            AuthorName = author.Name;

            publisher = pub;

            Title = pub.Name;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            // Stays true until Load finishes, which also keeps LoadMoreItemsCommand from running
            // while the first page is pending.
            IsBusy = true;
            // Load replaces the whole list, so the request starts again from the first page.
            page = 1;
            await ExecuteAndWaitForLoad(async () => preloadData = await WebApiProvider.GetAuthorEditionsListAsync(header.Id, page, null, publisher.Id));
            // False tells the caller that the first page could not be fetched.
            return preloadData != null;
        }

        public override void Load()
        {
            morePages = preloadData.MorePages;

            // Replaces the whole collection, so any pages appended earlier are dropped and the
            // list restarts at the first page.
            Editions = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Items);

            preloadData = null;

            IsBusy = false;

            Dictionary<string, string> dicPars = new Dictionary<string, string>() {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorPublisherEditions }
            };
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, dicPars);
        }
        #endregion

        #region CommandDefinition
        private void InitializeCommands()
        {
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItemsCommandExecute());
            SelectedItemCommand = new Command<CollectionItem>(async selectedItem => await SelectedItemCommandExecute(selectedItem));
            NavigateToPublisherCommand = new Command(async () => await NavigateToPublisherCommandExecute());
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            // page is raised before the request and is lowered again if the request fails, so a
            // failed page is requested again on the next scroll. For example, page 3 failing means
            // the next call asks for page 3 again.
            if (!IsBusy && morePages)
            {
                page++;

                IEnumerableWithCount<CollectionItem> dataToShow = null;
                await ExecuteInternetBoundAsync(async () =>
                {
                    dataToShow = await WebApiProvider.GetAuthorEditionsListAsync(header.Id, page, null, publisher.Id);

                    if (dataToShow != null)
                    {
                        morePages = dataToShow.MorePages;

                        // An empty page still updates morePages but adds nothing to the list.
                        if (dataToShow.Items.Count() > 0)
                        {
                            Editions.AddRange(dataToShow.Items);
                        }
                    }
                });

                if (dataToShow == null)
                {
                    page--;
                }
            }
        }

        /// <summary>
        /// Guarded by IsSilentlyBusy, so a second tap during navigation is ignored.
        /// </summary>
        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // TypeId is read as a CollectionItemType. A collection opens its comic list for
                // this author, a comic opens its detail page, and any other type does nothing.
                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Collection:
                        await NavigationService.PushAsync<AuthorEditionComicsViewModel>(vm => vm.Initialize(header, selectedItem));
                        break;
                    case CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                        {
                            vm.ComicHeader = selectedItem.CloneComic();
                            vm.ForceLoad = true;
                        });
                        break;
                    default:
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToPublisherCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Opens the publisher page with the publisher passed to Initialize.
                await NavigationService.PushAsync<PublisherViewModel>(vm => vm.PublisherHeader = publisher);

                IsSilentlyBusy = false;
            }
        }
        #endregion
    }
}
