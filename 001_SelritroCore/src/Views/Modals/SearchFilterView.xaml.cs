/*
 * Modal page that passes its view model to a base page typed for search results, then builds its
 * compiled XAML layout.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchFilterView : Base.ContentPageBase<SearchResultViewModel>
    {
        public SearchFilterView(IViewModel vm) : base (vm)
        {
            // Runs after the base constructor has received the view model.
            InitializeComponent();
        }
    }
}
