/*
 * Lists items for the page and forwards each tapped item to the view model's item-selected
 * command, clearing the list's selection first.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalReviewsView : ContentPageBase<ExternalReviewsViewModel>
    {
        public ExternalReviewsView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            SetHideableShadowNavBar(navBar, myCollectionList);
            myCollectionList.ItemTapped += MyCollectionList_ItemTapped;
        }

        /// <summary>
        /// A finalizer runs only when the page is garbage-collected, so the unsubscribe happens
        /// then rather than on navigation.
        /// </summary>
        ~ExternalReviewsView()
        {
            myCollectionList.ItemTapped -= MyCollectionList_ItemTapped;
        }

        private void MyCollectionList_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight left by the tap.
            myCollectionList.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
