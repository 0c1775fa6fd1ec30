/*
 * Connects a reviews list page to its view model. When the last loaded review scrolls into view
 * and no load is running, the page asks the view model for more. Tapping a review clears the
 * list's selection and passes the tapped item to the view model's selection command. Handlers are
 * attached in the constructor and detached in the finalizer.
 */
using Selritro.Core.Models;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewsView : ContentPageBase<ReviewsViewModel>
    {
        public ReviewsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            SetFullHideableNavBar(navBar, reviews);

            reviews.ItemAppearing += Reviews_ItemAppearing;
            reviews.ItemTapped += Reviews_ItemTapped;

        }

        ~ReviewsView()
        {
            reviews.ItemAppearing -= Reviews_ItemAppearing;
            reviews.ItemTapped -= Reviews_ItemTapped;
        }

        private void Reviews_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ViewModel.IsBusy || ViewModel.Reviews == null)
                return;

            // Compares by reference against the last element: with 20 reviews, only the item at
            // index 19 triggers loading.
            if (e.Item == (object)ViewModel.Reviews[ViewModel.Reviews.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        private void Reviews_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection so the tapped row does not stay highlighted.
            reviews.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
