/*
 * Lists all editions by an author, one page at a time, with an optional language filter. Preload
 * fetches the first page together with the author's languages. Load shows the editions and appends
 * those languages to a list that starts with an all-languages entry. Later pages and filter
 * changes go through GetEditionsList, which sends the selected language id to the server, or no
 * language for the all-languages entry. The language is chosen on a separate page that answers
 * through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AuthorEditionsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Choices handed to the language page, where entry Id 0 means no filter. The language
        /// handler moves the IsSelected flag from the old entry to the new one so the list marks
        /// the current filter.
        /// </summary>
        private readonly List<LanguageListItem> languages;

        private Author header;
        private AuthorEditionsDetail preloadData;

        private RangeEnabledObservableCollection<CollectionItem> editions;
        public RangeEnabledObservableCollection<CollectionItem> Editions
        {
            get { return editions; }
            private set
            {
                editions = value;
                RaisePropertyChanged("Editions");
            }
        }

        private LanguageListItem selectedLanguage;
        public LanguageListItem SelectedLanguage
        {
            get => selectedLanguage;
            private set
            {
                selectedLanguage = value;
                RaisePropertyChanged("SelectedLanguage");
                RaisePropertyChanged("ShowEditionLanguage");
            }
        }

        /// <summary>
        /// True only while the all-languages entry (Id 0) is selected, and raised again whenever
        /// SelectedLanguage changes.
        /// </summary>
        public bool ShowEditionLanguage => selectedLanguage.Id == 0;

        private bool morePages;
        private int page = 1;

        public Command LoadMoreItemsCommand { get; private set; }
        public Command<CollectionItem> SelectedItemCommand { get; private set; }
        public Command SelectLanguageCommand { get; private set; }

        public AuthorEditionsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            // The all-languages entry is both the first item of languages and the initial
            // selection, so selectedLanguage has a value before any fetch reads its Id.
            selectedLanguage = new LanguageListItem
            {
                Id = 0,
                Name = Strings.Strings.AllLanguages,
                IsSelected = true
            };
            languages = new List<LanguageListItem> { selectedLanguage };

            InitializeCommands();
        }

        public void Initialize(Author author)
        {
            header = author;

            Title = author.Name;
        }

        /// <summary>
        /// The first fetch sends no language parameter and also returns the languages that Load
        /// adds to the list; IsBusy stays set until Load.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetAuthorEditionsDetailAsync(header.Id, page);
            });

            return preloadData != null;
        }

        public override void Load()
        {
            morePages = preloadData.Editions.MorePages;
            Editions = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Editions.Items);

            // Load reads preloadData without a null check, so it depends on a Preload that
            // returned true.
            languages.AddRange(preloadData.Languages);

            preloadData = null;
            IsBusy = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorAllReleases }
            };

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
        }

        private void InitializeCommands()
        {
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItemsCommandExecute());

            SelectedItemCommand = new Command<CollectionItem>(
                async (CollectionItem selectedItem) => await SelectedItemCommandExecute(selectedItem));

            SelectLanguageCommand = new Command(async () => await SelectLanguageCommandExecute());
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            if (!IsBusy && morePages)
            {
                page++;
                if (!await GetEditionsList())
                {
                    page--;
                }
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Series items open that series' comics for this author, with the tapped item as
                // the edition. Comic items open the comic detail, and other types open nothing.
                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Collection:
                        await NavigationService.PushAsync<AuthorEditionComicsViewModel>((vm) =>
                        {
                            vm.Initialize(header, selectedItem);
                        });
                        break;
                    case CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                        {
                            vm.ComicHeader = selectedItem.CloneComic();
                            vm.ForceLoad = true;
                        });
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task SelectLanguageCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The subscription is made before the language page is pushed so that its reply
                // cannot be missed. The handler unsubscribes first, so one push handles at most
                // one reply, and a null language leaves the filter and list as they are.
                MessagingCenter.Subscribe<AuthorLanguagesViewModel, LanguageListItem>(
                 this, "selectLanguage",
                 async (sender, language) =>
                 {
                     MessagingCenter.Unsubscribe<AuthorLanguagesViewModel, LanguageListItem>(this, "selectLanguage");
                     if (language != null)
                     {
                         LanguageListItem oldLanguage = languages.Find((l) => l.IsSelected);
                         if (oldLanguage.Id != language.Id)
                         {
                             oldLanguage.IsSelected = false;
                             // The chosen id is expected to be one of the entries in languages.
                             LanguageListItem newLanguage = languages.Find((l) => l.Id == language.Id);
                             newLanguage.IsSelected = true;
                         }

                         // Even reselecting the same language clears Editions and refetches page 1
                         // with the filter.
                         Editions = null;
                         SelectedLanguage = language;
                         page = 1;
                         await GetEditionsList();
                     }
                 });

                await NavigationService.PushAsync<AuthorLanguagesViewModel>((vm) => vm.Initialize(languages));

                IsSilentlyBusy = false;
            }
        }

        private async Task<bool> GetEditionsList()
        {
            IEnumerableWithCount<CollectionItem> items = null;
            await ExecuteInternetBoundAsync(async () =>
            {
                int? language = null;
                // Id 0 maps to a null language, so no filter is sent; picking an entry with Id 3
                // requests the page with language 3.
                if (selectedLanguage.Id > 0)
                {
                    language = selectedLanguage.Id;
                }

                items = await WebApiProvider.GetAuthorEditionsListAsync(
                    header.Id, page, language, null);
                if (items != null)
                {
                    morePages = items.MorePages;
                    // Unlike the comics list, a null Editions is replaced even by an empty page,
                    // so a filter with no results shows an empty list rather than none.
                    if (editions == null)
                    {
                        Editions = new RangeEnabledObservableCollection<CollectionItem>(items.Items);
                    }
                    else if (items.Items.Count() > 0)
                    {
                        Editions.AddRange(items.Items);
                    }
                }
            });
            return items != null;
        }
    }
}
