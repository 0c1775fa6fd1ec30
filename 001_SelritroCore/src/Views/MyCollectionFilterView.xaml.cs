using System.Collections.Generic;
using Selritro.Core.Models.Enums;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    using Strings = Selritro.Core.Strings.Strings;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCollectionFilterView : ContentPageBase<MyCollectionFilterViewModel>
    {
        /// <summary>
        /// Maps each filter id to its summary row; the ids must be unique, since Dictionary.Add
        /// throws on a duplicate key, and they are cast back to MyCollectionFilterType when labels
        /// are refreshed.
        /// </summary>
        private Dictionary<int, MyCollectionFilterSummaryView> filterViews;

        /// <summary>
        /// InitializeComponent has to run first so that navBar and the filters grid exist; the rows
        /// are built and filled once before the PropertyChanged subscription starts.
        /// </summary>
        public MyCollectionFilterView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            navBar.TextActionCommand = ViewModel.ClearCommand;
            navBar.NavigationCommand = ViewModel.GoBackCommand;
            BuildFilters();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyed(bool clearContext = false)
        {
            // Detaching the handler keeps the view model from holding a reference to this page
            // after it is destroyed.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroyed(true);
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property is matched by its string name, so only a CurrentFilter change refreshes
            // the row values.
            if (e.PropertyName == "CurrentFilter")
            {
                RefreshFiltersValues();
            }
        }

        private void BuildFilters()
        {
            filterViews = new Dictionary<int, MyCollectionFilterSummaryView>();
            // Rows appear in call order, not id order; the ids only tell the view model which
            // filter was tapped and which label to show.
            if (ViewModel.IsComicFilter)
            {
                // A null empty value is passed here, unlike the other rows, which fall back to the
                // AllOfThem text.
                AddFilter(0, Strings.OrderBy, null);
                AddFilterSeparator();
                AddFilter(4, Strings.Grade, Strings.AllOfThem);
                AddFilter(5, Strings.Place, Strings.AllOfThem);
                AddFilter(6, Strings.Notes, Strings.AllOfThem);
                AddFilterSeparator();
                AddFilter(7, Strings.Reading, Strings.AllOfThem);
                AddFilter(8, Strings.Assessment, Strings.AllOfThem);
                AddFilter(9, Strings.Review, Strings.AllOfThem);
                AddFilterSeparator();
                AddFilter(2, Strings.Author, Strings.AllOfThem);
                AddFilter(3, Strings.Publisher, Strings.AllOfThem);
            }
            else
            {
                AddFilter(0, Strings.OrderBy, null);
                AddFilterSeparator();
                AddFilter(10, Strings.EditionStatus, Strings.AllOfThem);
                AddFilterSeparator();
                AddFilter(3, Strings.Publisher, Strings.AllOfThem);
                AddFilterSeparator();
                AddFilter(11, Strings.Visibility, Strings.AllOfThem);
            }

            RefreshFiltersValues();
        }

        private void AddFilterSeparator()
        {
            // A separator is an empty 26-unit row with no child, leaving a gap between groups of
            // filters.
            filters.RowDefinitions.Add(new RowDefinition { Height = 26 });
        }

        private void AddFilter(int filterId, string text, string emptyValue)
        {
            filters.RowDefinitions.Add(new RowDefinition { Height = 50 });
            var filter = new MyCollectionFilterSummaryView
            {
                Title = text,
                EmptyValue = emptyValue,
                Value = null,
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        // A tap sends this row's filterId as the command parameter.
                        Command = ViewModel.FilterSelectedCommand,
                        CommandParameter = filterId
                    }
                }
            };
            // Count - 1 is the row just added; in the comic layout OrderBy lands in row 0, the
            // first separator in row 1 and Grade in row 2.
            Grid.SetRow(filter, filters.RowDefinitions.Count - 1);
            filters.Children.Add(filter);
            filterViews.Add(filterId, filter);
        }

        private void RefreshFiltersValues()
        {
            foreach (var viewId in filterViews.Keys)
            {
                // Each label comes from CurrentFilter, using the int key cast back to the filter
                // enum.
                filterViews[viewId].Value = ViewModel.CurrentFilter.GetValueLabel((MyCollectionFilterType)viewId);
            }
        }
    }
}
