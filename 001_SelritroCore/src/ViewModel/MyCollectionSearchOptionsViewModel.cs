/*
 * Presents the choices for one collection filter and writes the picked choice back into the
 * filter. Initialize stores the filter type and the filter objects, builds a fixed option list,
 * reads the filter's current value as a string and selects the option with that value. For the
 * Place type the options come instead from a web API call in Preload and are built in Load, so
 * Initialize must run before Preload and Load, which both branch on the stored type. SearchCommand
 * saves the selection into the filter, passes the filter to the replacer and pops navigation,
 * while going back only forwards the selection to the updater when one was given.
 */
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Strings;
using Xamarin.Forms;
using System;
using Selritro.Core.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.ViewModel
{
    public class MyCollectionSearchOptionsViewModel : ViewModelBase
    {
        #region Properties

        private IEnumerable<MyPlace> preloadData;
        private MyCollectionFilterType filterType;
        private List<SuggestSearch> myOptions;
        private string selectedValue;
        private SuggestSearch selectedItem;

        /// <summary>
        /// The filter being edited and the two collaborators from Initialize; the updater may be
        /// null, and SingleFilterMode reports that case.
        /// </summary>
        private IMyCollectionFilter currentFilter;
        private IMyCollectionUpdateFilter updateFilterViewModel;
        private IMyCollectionReplaceFilter replaceFilterViewModel;

        public MyCollectionFilterType FilterType => filterType;

        public Xamarin.Forms.GridLength ViewResultsHeight
        {
            // Fixed height of 80 plus the bottom safe-area space, e.g. a safe space of 34 gives an
            // absolute height of 114.
            get { return new Xamarin.Forms.GridLength(80 + CommonSettings.BottomSafeSpace, Xamarin.Forms.GridUnitType.Absolute); }
        }

        public List<SuggestSearch> Options
        {
            get => myOptions;
            set
            {
                myOptions = value;
                RaisePropertyChanged("Options");
            }
        }

        public string SelectedValue
        {
            get => selectedValue;
            private set
            {
                selectedValue = value;
                RaisePropertyChanged("SelectedValue");
            }
        }



        /// <summary>
        /// Selecting an item copies its Value into SelectedValue, so the two stay in step; setting
        /// null leaves SelectedValue at its previous value.
        /// </summary>
        public SuggestSearch SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                if (selectedItem != null)
                    SelectedValue = selectedItem.Value;

                RaisePropertyChanged("SelectedItem");
            }
        }

        public bool SingleFilterMode => updateFilterViewModel == null;

        public Command SearchCommand
        {
            get;
            private set;
        }
        #endregion

        #region Constructor
        public MyCollectionSearchOptionsViewModel()
        {
            InitializeCommands();
        }

        #endregion

        #region Methods

        /// <summary>
        /// currentFilter is dereferenced right away, so filter must not be null. BuildOptions runs
        /// before the current value is read, and both run before InitializeSelectedItem, because
        /// the match needs the options and the value.
        /// </summary>
        public void Initialize(MyCollectionFilterType type, IMyCollectionFilter filter, IMyCollectionUpdateFilter filterUpdater, IMyCollectionReplaceFilter filterReplacer)
        {
            filterType = type;
            currentFilter = filter;
            updateFilterViewModel = filterUpdater;
            replaceFilterViewModel = filterReplacer;
            BuildOptions();
            SelectedValue = currentFilter.GetValueAsString(filterType);
            InitializeSelectedItem();

            // Title is only set for choice-list filters; the text filter types and any other value
            // leave Title as it was.
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    Title = Strings.Strings.OrderBy;
                    break;
                case MyCollectionFilterType.ReadStatus:
                    Title = Strings.Strings.Reading;
                    break;
                case MyCollectionFilterType.Rate:
                    Title = Strings.Strings.Assessment;
                    break;
                case MyCollectionFilterType.Review:
                    Title = Strings.Strings.Review;
                    break;
                case MyCollectionFilterType.Place:
                    Title = Strings.Strings.Place;
                    break;
                case MyCollectionFilterType.Grade:
                    Title = Strings.Strings.Grade;
                    break;
                case MyCollectionFilterType.EditionStatus:
                    Title = Strings.Strings.EditionStatus;
                    break;
                case MyCollectionFilterType.EditionVisibility:
                    Title = Strings.Strings.Visibility;
                    break;
                case MyCollectionFilterType.Title:
                case MyCollectionFilterType.Author:
                case MyCollectionFilterType.Publisher:
                case MyCollectionFilterType.Notes:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Leaving by back still hands the current selection, possibly null, to the updater when
        /// one exists, and back navigation is never blocked.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            if (updateFilterViewModel != null)
            {
                updateFilterViewModel.UpdateFilterValue(filterType, SelectedItem);
            }


            return Task.FromResult(true);
        }

        private void InitializeCommands()
        {
            SearchCommand = new Command(async () => await SearchCommandExecute());
        }

        /// <summary>
        /// Only the Place type needs data from the server; for every other type this returns true
        /// at once. preloadData is reset first so a failed fetch leaves it null and makes this
        /// return false.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            preloadData = null;
            if (filterType == MyCollectionFilterType.Place)
            {
                // IsBusy is set here and cleared at the end of Load.
                IsBusy = true;

                await ExecuteAndWaitForLoad(async () =>
                {
                    preloadData = await WebApiProvider.GetMyCollectionMyPlacesAsync();
                });

                return preloadData != null;
            }

            return true;
        }

        /// <summary>
        /// For Place the list starts with an "all" entry valued "0" followed by one entry per
        /// place, its value being the place Id as a string. Selection is matched again here because
        /// Initialize ran while Options was still empty for this type; e.g. a stored value "7"
        /// selects the place whose Id is 7.
        /// </summary>
        public override void Load()
        {
            if (filterType == MyCollectionFilterType.Place)
            {
                var options = new List<SuggestSearch>();
                options.Add(new SuggestSearch(Strings.Strings.AllOfThem, "0"));
                foreach (var place in preloadData)
                {
                    options.Add(new SuggestSearch(place.Name, place.Id.ToString()));
                }
                Options = options;
                InitializeSelectedItem();
            }
            // Cleared for every filter type, not just Place, so the busy flag from Preload is
            // always reset.
            IsBusy = false;
        }

        private async Task SearchCommandExecute()
        {
            // The silent busy flag makes repeated taps do nothing while the save and the
            // navigation pop are still running.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;


                // SelectedItem can be null when no option matched the stored value, and that null
                // is passed on unchanged.
                currentFilter.SetValueFromSuggestSearch(filterType, SelectedItem);


                // The replacer is used without a null check, so Initialize must always receive
                // one.
                replaceFilterViewModel.ReplaceFilter(currentFilter);

                // With an updater present the overload taking 1 is used; without one the
                // parameterless pop is used.
                if(updateFilterViewModel != null)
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
        /// Linear scan using string equality on Value; the first match wins and stops the loop. If
        /// nothing matches, SelectedItem keeps whatever it held before. Example: a Rate value of
        /// "5" selects the "3 Stars" entry.
        /// </summary>
        private void InitializeSelectedItem()
        {
            if (Options != null)
            {
                foreach (var item in Options)
                {
                    if(item.Value == selectedValue)
                    {
                        SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Option values are strings that are compared with the filter's GetValueAsString output
        /// and given back through SetValueFromSuggestSearch, so their text must use the same format
        /// as the filter. Text filter types and Place get no list here, leaving Options as it was.
        /// </summary>
        private void BuildOptions()
        {
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    // A filter whose IsComicsFilter is false only gets the two title orders "1"
                    // and "2"; otherwise six orders valued "0" to "5" are offered.
                    if (currentFilter.IsComicsFilter == false)
                    {
                        Options = new List<SuggestSearch>()
                        {
                            new SuggestSearch(Strings.Strings.OrderByTitleAZ, "1"),
                            new SuggestSearch(Strings.Strings.OrderByTitleZA, "2")
                        };
                    }
                    else
                    {
                        Options = new List<SuggestSearch>()
                        {
                            new SuggestSearch(Strings.Strings.OrderByLastAdded, "0"),
                            new SuggestSearch(Strings.Strings.OrderByTitleAZ, "1"),
                            new SuggestSearch(Strings.Strings.OrderByTitleZA, "2"),
                            new SuggestSearch(Strings.Strings.OrderByLastPublished, "3"),
                            new SuggestSearch(Strings.Strings.OrderByLastPublishedDesc, "4"),
                            new SuggestSearch(Strings.Strings.OrderByTopRate, "5")
                        };
                    }
                    break;
                // Here the "all" entry is valued "1", and the other two are "2" and "3".
                case MyCollectionFilterType.ReadStatus:
                    Options = new List<SuggestSearch>()
                    {
                        new SuggestSearch(Strings.Strings.AllOfThem, "1"),
                        new SuggestSearch(Strings.Strings.ComicsRead, "2"),
                        new SuggestSearch(Strings.Strings.ToRead, "3")
                    };
                    break;
                // "All" is "0", rated and not rated are "1" and "2", and star counts one to five
                // map to "3" through "7", i.e. stars plus two.
                case MyCollectionFilterType.Rate:
                    Options = new List<SuggestSearch>()
                    {
                        new SuggestSearch(Strings.Strings.AllOfThem, "0"),
                        new SuggestSearch(Strings.Strings.Rated, "1"),
                        new SuggestSearch(Strings.Strings.NotRated, "2"),
                        new SuggestSearch("1 " + Strings.Strings.Star, "3"),
                        new SuggestSearch("2 " + Strings.Strings.Stars, "4"),
                        new SuggestSearch("3 " + Strings.Strings.Stars, "5"),
                        new SuggestSearch("4 " + Strings.Strings.Stars, "6"),
                        new SuggestSearch("5 " + Strings.Strings.Stars, "7")
                    };
                    break;
                case MyCollectionFilterType.Review:
                    Options = new List<SuggestSearch>()
                    {
                        new SuggestSearch(Strings.Strings.AllOfThem, "0"),
                        new SuggestSearch(Strings.Strings.WithReview, "1"),
                        new SuggestSearch(Strings.Strings.WithoutReview, "2")
                    };
                    break;

                // "All" uses "-1"; each grade's value is the ComicGrades member cast to int and
                // written as a decimal string, with its label from GetComicGradeName.
                case MyCollectionFilterType.Grade:
                    Options = new List<SuggestSearch>()
                    {
                        new SuggestSearch(Strings.Strings.AllOfThem, "-1"),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.Bad), ((int)ComicGrades.Bad).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.Passable), ((int)ComicGrades.Passable).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.Good), ((int)ComicGrades.Good).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.VeryGood), ((int)ComicGrades.VeryGood).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.AlmosPerfect), ((int)ComicGrades.AlmosPerfect).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.Perfect), ((int)ComicGrades.Perfect).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.AlmosNew), ((int)ComicGrades.AlmosNew).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.New), ((int)ComicGrades.New).ToString()),
                        new SuggestSearch(CommonFunctions.GetComicGradeName(ComicGrades.NewNotUsed), ((int)ComicGrades.NewNotUsed).ToString())
                    };
                    break;

                // Each entry also carries a description as a third argument. The values are not in
                // list order: the list shows 0, 3, 1, 2, 4, 5, so display order and stored value
                // are independent.
                case MyCollectionFilterType.EditionStatus:
                    Options = new List<SuggestSearch>()
                    {
                        new SuggestSearch(Strings.Strings.AllOfThem, "0",Strings.Strings.MyCollectionsTypeAllDesc),
                        new SuggestSearch(Strings.Strings.CollectionInProgress, "3",Strings.Strings.MyCollectionsTypeInProgressDesc),
                        new SuggestSearch(Strings.Strings.CollectionsCompleted, "1",Strings.Strings.MyCollectionsTypeCompleteDesc),
                        new SuggestSearch(Strings.Strings.CollectionIncompleted, "2",Strings.Strings.MyCollectionsTypeToCompleteDesc),
                        new SuggestSearch(Strings.Strings.CollectionsStopped, "4",Strings.Strings.MyCollectionsTypeNoCompleteDesc),
                        new SuggestSearch(Strings.Strings.CollectionsToBuy, "5",Strings.Strings.MyCollectionsTypeToBuyDesc)
                    };
                    break;
                // Only two choices: "-1" for all and "1" for hidden only.
                case MyCollectionFilterType.EditionVisibility:
                    Options = new List<SuggestSearch>()
                    {
                        new SuggestSearch(Strings.Strings.AllOfThem, "-1"),
                        new SuggestSearch(Strings.Strings.HiddenOnly, "1")
                    };
                    break;
                case MyCollectionFilterType.Title:
                case MyCollectionFilterType.Author:
                case MyCollectionFilterType.Publisher:
                case MyCollectionFilterType.Place:
                case MyCollectionFilterType.Notes:
                    break;
                default:
                    break;
            }
        }
        #endregion


    }
}
