using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Strings;
using Xamarin.Forms;
using System;
using Selritro.Core.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Edits one free-text collection filter (title, author or publisher): the user types, picks
    /// one of the server's suggestions and applies it. Sibling of
    /// MyCollectionSearchOptionsViewModel, which edits the filters that have a fixed option list.
    /// </summary>
    public class MyCollectionSearchSelectorViewModel : ViewModelBase
    {
        #region Properties

        private MyCollectionFilterType filterType;
        private IEnumerable<SuggestSearch> mySuggestions;
        private string selectedValue;
        private SuggestSearch selectedItem;
        private string textToSearch;
        private bool hasCurrentFilter;
        private CancellationTokenSource suggestionsTokenSource;

        private IMyCollectionFilter currentFilter;
        private IMyCollectionUpdateFilter updateFilterViewModel;
        private IMyCollectionReplaceFilter replaceFilterViewModel;

        public MyCollectionFilterType FilterType => filterType;

        public Xamarin.Forms.GridLength ViewResultsHeight
        {
            // Same band as the options page: 80 units plus the bottom safe-area inset.
            get { return new Xamarin.Forms.GridLength(80 + CommonSettings.BottomSafeSpace, Xamarin.Forms.GridUnitType.Absolute); }
        }

        public IEnumerable<SuggestSearch> MySuggestions
        {
            get => mySuggestions;
            set
            {
                mySuggestions = value;
                RaisePropertyChanged(nameof(MySuggestions));
                RaisePropertyChanged(nameof(HasSuggestions));
            }
        }

        public bool HasSuggestions => mySuggestions != null && mySuggestions.Any();

        /// <summary>
        /// True when the filter already held a value for this type when the page opened; the page
        /// then shows that value above the suggestions.
        /// </summary>
        public bool HasCurrentFilter
        {
            get => hasCurrentFilter;
            private set
            {
                hasCurrentFilter = value;
                RaisePropertyChanged(nameof(HasCurrentFilter));
            }
        }

        public string SelectedValue
        {
            get => selectedValue;
            private set
            {
                selectedValue = value;
                RaisePropertyChanged(nameof(SelectedValue));
            }
        }

        /// <summary>
        /// The chosen suggestion. Null means no value, which clears the filter when applied.
        /// </summary>
        public SuggestSearch SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                SelectedValue = selectedItem?.Value;

                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Text typed in the search box. Every change restarts the wait before suggestions are
        /// asked for, so only the last text of a typing burst reaches the server.
        /// </summary>
        public string TextToSearch
        {
            get => textToSearch;
            set
            {
                textToSearch = value;
                RaisePropertyChanged(nameof(TextToSearch));
                RequestSuggestions();
            }
        }

        public string SearchPlaceholder { get; private set; }

        public string SuggestionsTitle { get; private set; }

        /// <summary>
        /// True when no updater was supplied, meaning this page edits a single filter directly.
        /// </summary>
        public bool SingleFilterMode => updateFilterViewModel == null;

        public Command SearchCommand
        {
            get;
            private set;
        }

        public Command<SuggestSearch> SuggestSelectedCommand
        {
            get;
            private set;
        }

        public Command ClearCommand
        {
            get;
            private set;
        }
        #endregion

        #region Constructor
        public MyCollectionSearchSelectorViewModel()
        {
            InitializeCommands();
        }

        #endregion

        #region Methods

        public void Initialize(MyCollectionFilterType type, IMyCollectionFilter filter, IMyCollectionUpdateFilter filterUpdater, IMyCollectionReplaceFilter filterReplacer)
        {
            filterType = type;
            currentFilter = filter;
            updateFilterViewModel = filterUpdater;
            replaceFilterViewModel = filterReplacer;
            mySuggestions = null;
            textToSearch = null;
            SuggestionsTitle = Strings.Strings.Suggestions;

            switch (filterType)
            {
                case MyCollectionFilterType.Title:
                    Title = currentFilter.IsComicsFilter ? Strings.Strings.SearchComics : Strings.Strings.SearchCollections;
                    SearchPlaceholder = currentFilter.IsComicsFilter ? Strings.Strings.SearchYourComicsPlaceholder : Strings.Strings.SearchYourEditionsPlaceholder;
                    // The title is plain text, so the current one is put back in the search box.
                    var currentTitle = currentFilter.GetValueAsString(filterType);
                    textToSearch = currentTitle;
                    SelectedItem = string.IsNullOrEmpty(currentTitle) ? null : new SuggestSearch(currentTitle);
                    break;
                case MyCollectionFilterType.Author:
                    Title = Strings.Strings.Author;
                    SearchPlaceholder = Strings.Strings.SelectAnAuthor;
                    SelectedItem = currentFilter.GetValue(filterType) as SuggestSearch;
                    break;
                case MyCollectionFilterType.Publisher:
                    Title = Strings.Strings.Publisher;
                    SearchPlaceholder = Strings.Strings.SearchFilterPublisher;
                    SelectedItem = currentFilter.GetValue(filterType) as SuggestSearch;
                    break;
                default:
                    SelectedItem = null;
                    break;
            }

            HasCurrentFilter = currentFilter.HasFilterActive(filterType);
        }

        public override Task<bool> CanGoBack()
        {
            // As on the options page: leaving with the back button reports the current choice to
            // the updater in multi-filter mode, and discards it in single-filter mode.
            suggestionsTokenSource?.Cancel();
            if (updateFilterViewModel != null)
            {
                updateFilterViewModel.UpdateFilterValue(filterType, SelectedItem);
            }

            return Task.FromResult(true);
        }

        private void InitializeCommands()
        {
            SearchCommand = new Command(async () => await SearchCommandExecute());
            SuggestSelectedCommand = new Command<SuggestSearch>((s) => SuggestSelectedCommandExecute(s));
            ClearCommand = new Command(() => ClearCommandExecute());
        }

        public override Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            return Task.FromResult(true);
        }

        public override void Load()
        {
            IsBusy = false;
        }

        private async Task SearchCommandExecute()
        {
            // Same re-entry guard as the options page.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                suggestionsTokenSource?.Cancel();

                // A title filter takes whatever is in the search box; blank text clears it.
                if (filterType == MyCollectionFilterType.Title)
                {
                    SelectedItem = string.IsNullOrWhiteSpace(textToSearch) ? null : new SuggestSearch(textToSearch.Trim());
                }

                currentFilter.SetValueFromSuggestSearch(filterType, SelectedItem);

                replaceFilterViewModel.ReplaceFilter(currentFilter);

                // With an updater present this page was opened from the list of filters, so it
                // pops that list too.
                if (updateFilterViewModel != null)
                {
                    await NavigationService.PopAsync(1);
                }
                else
                {
                    await NavigationService.PopAsync();
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Marks the tapped suggestion as the chosen value. For a title the suggestion also fills
        /// the search box, without asking for new suggestions.
        /// </summary>
        private void SuggestSelectedCommandExecute(SuggestSearch suggest)
        {
            if (suggest == null)
            {
                return;
            }

            SelectedItem = suggest;

            if (filterType == MyCollectionFilterType.Title)
            {
                textToSearch = suggest.Value;
                RaisePropertyChanged(nameof(TextToSearch));
            }
        }

        /// <summary>
        /// Empties the search box, the suggestions and the chosen value; applying afterwards
        /// clears this filter.
        /// </summary>
        private void ClearCommandExecute()
        {
            suggestionsTokenSource?.Cancel();
            textToSearch = string.Empty;
            RaisePropertyChanged(nameof(TextToSearch));
            MySuggestions = null;
            SelectedItem = null;
        }

        /// <summary>
        /// Cancels the pending request and starts a new one after the usual search pause. A
        /// request overtaken by newer text never replaces the suggestions.
        /// </summary>
        private async void RequestSuggestions()
        {
            suggestionsTokenSource?.Cancel();
            suggestionsTokenSource = new CancellationTokenSource();
            CancellationToken ct = suggestionsTokenSource.Token;
            var text = textToSearch;

            try
            {
                IEnumerable<SuggestSearch> collection = new List<SuggestSearch>();

                if (!string.IsNullOrWhiteSpace(text))
                {
                    await Task.Delay(CommonSettings.MILISECONDS_TO_WAIT_SEARCH, ct);

                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        switch (filterType)
                        {
                            case MyCollectionFilterType.Author:
                                collection = await WebApiProvider.SuggestAuthor(text);
                                break;
                            case MyCollectionFilterType.Publisher:
                                collection = await WebApiProvider.SuggestPublisher(text);
                                break;
                            default:
                                collection = await WebApiProvider.SuggestSearch(text);
                                break;
                        }
                    }, true);
                }

                ct.ThrowIfCancellationRequested();

                Device.BeginInvokeOnMainThread(() =>
                {
                    MySuggestions = new ObservableCollection<SuggestSearch>(collection ?? new List<SuggestSearch>());
                });
            }
            catch (OperationCanceledException)
            {
            }
        }
        #endregion
    }
}
