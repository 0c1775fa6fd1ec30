/*
 * Shows suggestion rows for a collection filter, adjusting row height and the nav-bar icon from
 * the view model at construction. Taps on suggestions reach the view model only between OnAttached
 * and OnDetached, when the handler is subscribed.
 */
namespace Selritro.Core.Views {
    public partial class MyCollectionSearchOptionsView : global::Selritro.Core.Views.Base.ContentPageBase<global::Selritro.Core.ViewModel.MyCollectionSearchOptionsViewModel> {
        public MyCollectionSearchOptionsView(global::Selritro.Core.ViewModel.Base.IViewModel vm) : 
                base(vm) {
            this.InitializeComponent();
            // Edition-status filters get 70-unit rows instead of the list's default height.
            if ((this.ViewModel.FilterType == global::Selritro.Core.Models.Enums.MyCollectionFilterType.EditionStatus)) {
                this.autoCompleteList.RowHeight = 70;
            }
            // Single-filter mode shows a close icon in place of the back icon.
            if (this.ViewModel.SingleFilterMode) {
                this.navBar.NavigationIcon = global::Selritro.Core.Common.CommonEnums.NavBarBackIcon.Close;
            }
        }
        
        protected override void OnAttached() {
            this.autoCompleteList.ItemSelected += this.AutoCompleteList_ItemSelected;
        }
        
        protected override void OnDetached() {
            this.autoCompleteList.ItemSelected -= this.AutoCompleteList_ItemSelected;
        }
        
        private void AutoCompleteList_ItemSelected(object sender, global::Xamarin.Forms.SelectedItemChangedEventArgs e) {
            global::Selritro.Core.Models.SuggestSearch selectedUserSearch = e.SelectedItem as global::Selritro.Core.Models.SuggestSearch;
            if ((selectedUserSearch != null)) {
                // Clearing the list selection lets the same suggestion be picked again. Any
                // ItemSelected raised with a null item fails the type check and is ignored.
                this.autoCompleteList.SelectedItem = null;
                this.ViewModel.SelectedItem = selectedUserSearch;
            }
        }
    }
}
