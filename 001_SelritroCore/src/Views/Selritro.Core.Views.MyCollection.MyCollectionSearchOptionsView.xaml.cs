[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Selritro.Core.Views.MyCollection.MyCollectionSearchOptionsView.xaml", "Views/MyCollection/MyCollectionSearchOptionsView.xaml", typeof(global::Selritro.Core.Views.MyCollectionSearchOptionsView))]

namespace Selritro.Core.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/MyCollection/MyCollectionSearchOptionsView.xaml")]
    public partial class MyCollectionSearchOptionsView : global::Selritro.Core.Views.Base.ContentPageBase<global::Selritro.Core.ViewModel.MyCollectionSearchOptionsViewModel> {
        private global::Selritro.Core.Views.Base.ContentPageBase<global::Selritro.Core.ViewModel.MyCollectionSearchOptionsViewModel> contentPage;
        private global::Xamarin.Forms.Grid contentGrid;
        private global::Selritro.Core.Views.Controls.CustomNavBar navBar;
        private global::Xamarin.Forms.ListView autoCompleteList;
        
        public MyCollectionSearchOptionsView(global::Selritro.Core.ViewModel.Base.IViewModel vm) : 
                base(vm) {
            this.InitializeComponent();
            // Edition status rows are drawn 70 high instead of the 50 set in XAML. This must run
            // after InitializeComponent, which is where autoCompleteList gets assigned.
            if ((this.ViewModel.FilterType == global::Selritro.Core.Models.Enums.MyCollectionFilterType.EditionStatus)) {
                this.autoCompleteList.RowHeight = 70;
            }
            // In single filter mode the nav bar shows a close icon instead of back.
            if (this.ViewModel.SingleFilterMode) {
                this.navBar.NavigationIcon = global::Selritro.Core.Common.CommonEnums.NavBarBackIcon.Close;
            }
        }
        
        /// <summary>
        /// The ItemSelected handler is attached here and detached in OnDetached, so this page adds
        /// and removes it exactly once per attach.
        /// </summary>
        protected override void OnAttached() {
            this.autoCompleteList.ItemSelected += this.AutoCompleteList_ItemSelected;
        }
        
        protected override void OnDetached() {
            this.autoCompleteList.ItemSelected -= this.AutoCompleteList_ItemSelected;
        }
        
        private void AutoCompleteList_ItemSelected(object sender, global::Xamarin.Forms.SelectedItemChangedEventArgs e) {
            global::Selritro.Core.Models.SuggestSearch selectedUserSearch = e.SelectedItem as global::Selritro.Core.Models.SuggestSearch;
            if ((selectedUserSearch != null)) {
                // Clearing the selection first lets the same row fire ItemSelected again when
                // tapped twice. Setting it to null raises ItemSelected with a null item, which the
                // null check above ignores.
                this.autoCompleteList.SelectedItem = null;
                this.ViewModel.SelectedItem = selectedUserSearch;
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MyCollectionSearchOptionsView));
            this.contentPage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Selritro.Core.Views.Base.ContentPageBase<global::Selritro.Core.ViewModel.MyCollectionSearchOptionsViewModel>>(this, "contentPage");
            this.contentGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "contentGrid");
            this.navBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Selritro.Core.Views.Controls.CustomNavBar>(this, "navBar");
            this.autoCompleteList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "autoCompleteList");
        }
    }
}
