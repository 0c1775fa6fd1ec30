/*
 * Code-behind for a search screen that drives a view model. The constructor sets the nav icon,
 * binds the entry text two-way to TextToSearch, copies the placeholder and title, and picks a row
 * template for title filters. OnAttached subscribes to list selection and entry completion and
 * focuses the entry, and OnDestroyed undoes both. Picked suggestions and completed entries are
 * passed to view model commands.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class MyCollectionSearchSelectorView
    {
        public MyCollectionSearchSelectorView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            if(ViewModel.SingleFilterMode)
            {
                navBar.NavigationIcon = CommonEnums.NavBarBackIcon.Close;
            }

            // The explicit source is the BindingContext at construction, so a later context change
            // doesn't retarget this binding.
            entry.SetBinding(Entry.TextProperty, new Binding("TextToSearch", BindingMode.TwoWay, source: BindingContext));
            entry.Placeholder = ViewModel.SearchPlaceholder;
            suggestionsTitle.Text = ViewModel.SuggestionsTitle;

            if (ViewModel.SelectedItem != null)
            {
                activeFilter.BindingContext = ViewModel.SelectedItem;
            }

            if (ViewModel.FilterType == Models.Enums.MyCollectionFilterType.Title)
            {
                // Title filters use SearchSuggestionViewCell rows, and other filter types keep the
                // existing template.
                autoCompleteList.ItemTemplate = new DataTemplate(() =>
                {
                    return new SearchSuggestionViewCell();
                });
            }
        }

        protected override void OnAttached()
        {
            autoCompleteList.ItemSelected += AutoCompleteList_ItemSelected;
            entry.Completed += Entry_Completed;

            entry.Focus();
        }

        public override void OnDestroyed(bool clearContext = false)
        {
            autoCompleteList.ItemSelected -= AutoCompleteList_ItemSelected;
            entry.Completed -= Entry_Completed;
            entry.Unfocus();

            // Always passes true to the base, ignoring the clearContext argument.
            base.OnDestroyed(true);
        }

        void AutoCompleteList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem raises ItemSelected again with null, and this check makes that
            // second call do nothing; clearing also lets the same suggestion be picked again.
            if (autoCompleteList.SelectedItem != null)
            {
                autoCompleteList.SelectedItem = null;
                ViewModel.SuggestSelectedCommand.Execute(e.SelectedItem);
            }
        }

        void Entry_Completed(object sender, System.EventArgs e)
        {
            // The search uses the text that the two-way binding has already written to
            // TextToSearch.
            ViewModel.SearchCommand.Execute(null);
        }
    }
}
