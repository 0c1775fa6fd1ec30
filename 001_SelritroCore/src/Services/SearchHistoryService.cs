/*
 * Keeps short per-user lists of recent searches for four history types. The lists are loaded
 * lazily from the secure settings store and written back only when Save is called. Every public
 * method except Save first runs Initialize. Initialize fills any missing type from the store and
 * replaces a history owned by another user with an empty one. Add keeps each list
 * most-recent-first, without duplicate values, trimmed to its type's limit.
 */
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.SearchHistoryService))]

namespace Selritro.Core.Services
{
    /// <summary>
    /// The unit stored for each history type. Its constructor takes the logged-in user's id, so
    /// CurrentUserLogged must be set, and later loads compare against that id.
    /// </summary>
    public class SearchHistory
    {
        public int IdUser { get; set; }
        public List<SuggestSearch> History { get; private set; }

        public SearchHistory()
        {
            IdUser = CommonSettings.CurrentUserLogged.Id;
            History = new List<SuggestSearch>();
        }

        public void Clear() =>
            History.Clear();
    }

    public class SearchHistoryService : ISearchHistoryService
    {
        private readonly ISettingsService settingsService;

        private const string SEARCH_HISTORY_KEY = "SEARCH_HISTORY";
        private const int SEARCH_HISTORY_LENGTH = 5;

        private const string SEARCH_MYCOLLECTION_COMIC_HISTORY_KEY = "SEARCH_MYCOLLECTION_COMIC_HISTORY";
        private const int SEARCH_MYCOLLECTION_COMIC_HISTORY_LENGTH = 5;

        private const string SEARCH_MYCOLLECTION_AUTHOR_HISTORY_KEY = "SEARCH_MYCOLLECTION_AUTHOR_HISTORY";
        private const int SEARCH_MYCOLLECTION_AUTHOR_HISTORY_LENGTH = 5;

        private const string SEARCH_MYCOLLECTION_PUBLISHER_HISTORY_KEY = "SEARCH_MYCOLLECTION_PUBLISHER_HISTORY";
        private const int SEARCH_MYCOLLECTION_PUBLISHER_HISTORY_LENGTH = 5;

        /// <summary>
        /// Null until the first Initialize; after that it holds one entry for each of the four
        /// history types.
        /// </summary>
        private Dictionary<SearchHistoryType, SearchHistory> historyCollection;

        public SearchHistoryService()
        {
            settingsService = DependencyService.Get<ISettingsService>();
        }

        public void Add(string search)
        {
            Initialize();

            Add(SearchHistoryType.Search, new SuggestSearch(search));
        }

        /// <summary>
        /// Puts search at the front of the type's list, matching duplicates by Value only. With a
        /// limit of 5, adding f to a,b,c,d,e gives f,a,b,c,d,e, and the last entry is dropped to
        /// leave f,a,b,c,d. Adding c then moves it to the front: f,a,b,d becomes c,f,a,b,d. A
        /// duplicate already at the front leaves the list and its existing object unchanged.
        /// </summary>
        public void Add(SearchHistoryType type, SuggestSearch search)
        {
            Initialize();

            if (historyCollection[type].History.Count == 0)
            {
                historyCollection[type].History.Add(search);
                return;
            }

            var idxDuplicate = historyCollection[type].History.FindIndex(s => s.Value == search.Value);

            // If it doesn't exist
            if (idxDuplicate == -1)
            {
                historyCollection[type].History.Insert(0, search);
                // If max length is exceeded
                if (historyCollection[type].History.Count > GetSearckTypeMaxLength(type)) historyCollection[type].History.RemoveAt(historyCollection[type].History.Count - 1);
            }
            else
            {
                if (idxDuplicate != 0)
                {
                    // If it exits and it's different
                    historyCollection[type].History.RemoveAt(idxDuplicate);
                    historyCollection[type].History.Insert(0, search);
                }
            }
        }

        public List<SuggestSearch> Get()
        {
            Initialize();

            return Get(SearchHistoryType.Search);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it are kept in memory
        /// and written by the next Save.
        /// </summary>
        public List<SuggestSearch> Get(SearchHistoryType type)
        {
            Initialize();

            return historyCollection[type].History;
        }

        /// <summary>
        /// Writes every loaded type, including emptied ones, under its own key; before the first
        /// Initialize nothing is loaded, so nothing is written.
        /// </summary>
        public void Save()
        {
            if (historyCollection != null && historyCollection.Count > 0)
            {
                foreach (var key in historyCollection.Keys)
                {
                    settingsService.SecureStoreSave(GetSearckTypeKey(key), historyCollection[key]);
                }
            }
        }

        /// <summary>
        /// Empties only the in-memory list; the stored copy changes on the next Save.
        /// </summary>
        public void Clear(SearchHistoryType type)
        {
            Initialize();

            if (historyCollection != null && historyCollection.Count > 0 && historyCollection.ContainsKey(type))
                historyCollection[type]?.Clear();
        }

        /// <summary>
        /// Runs on each access, so a change of logged-in user is picked up by the next call.
        /// </summary>
        private void Initialize()
        {
            if (historyCollection == null)
                historyCollection = new Dictionary<SearchHistoryType, SearchHistory>();

            InitializeHistoryList(SearchHistoryType.Search);
            InitializeHistoryList(SearchHistoryType.MyCollectionComic);
            InitializeHistoryList(SearchHistoryType.MyCollectionAuthor);
            InitializeHistoryList(SearchHistoryType.MyCollectionPublisher);
        }

        /// <summary>
        /// Loads a missing or null entry from the store and ignores stored data that belongs to a
        /// different user. An entry already in memory is replaced by an empty history when the user
        /// has changed, without saving it first.
        /// </summary>
        private void InitializeHistoryList(SearchHistoryType type)
        {
            if (!historyCollection.ContainsKey(type))
                historyCollection[type] = null;

            if (historyCollection[type] == null)
            {
                var searchHistory = settingsService.SecureStoreRead<SearchHistory>(GetSearckTypeKey(type));
                if (searchHistory == null || (searchHistory != null && searchHistory.IdUser != CommonSettings.CurrentUserLogged.Id))
                    searchHistory = new SearchHistory();

                historyCollection[type] = searchHistory;
            }
            else
            {
                if (historyCollection[type].IdUser != CommonSettings.CurrentUserLogged.Id)
                    historyCollection[type] = new SearchHistory();
            }
        }

        /// <summary>
        /// Unknown types fall back to the key used by SearchHistoryType.Search.
        /// </summary>
        private string GetSearckTypeKey(SearchHistoryType type)
        {
            switch (type)
            {
                case SearchHistoryType.Search: return SEARCH_HISTORY_KEY;
                case SearchHistoryType.MyCollectionComic: return SEARCH_MYCOLLECTION_COMIC_HISTORY_KEY;
                case SearchHistoryType.MyCollectionAuthor: return SEARCH_MYCOLLECTION_AUTHOR_HISTORY_KEY;
                case SearchHistoryType.MyCollectionPublisher: return SEARCH_MYCOLLECTION_PUBLISHER_HISTORY_KEY;
                default: return SEARCH_HISTORY_KEY;
            }
        }

        /// <summary>
        /// Every type is limited to five entries; unknown types fall back to the Search limit.
        /// </summary>
        private int GetSearckTypeMaxLength(SearchHistoryType type)
        {
            switch (type)
            {
                case SearchHistoryType.Search: return SEARCH_HISTORY_LENGTH;
                case SearchHistoryType.MyCollectionComic: return SEARCH_MYCOLLECTION_COMIC_HISTORY_LENGTH;
                case SearchHistoryType.MyCollectionAuthor: return SEARCH_MYCOLLECTION_AUTHOR_HISTORY_LENGTH;
                case SearchHistoryType.MyCollectionPublisher: return SEARCH_MYCOLLECTION_PUBLISHER_HISTORY_LENGTH;
                default: return SEARCH_HISTORY_LENGTH;
            }
        }
    }
}
