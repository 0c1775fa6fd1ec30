/*
 * Xamarin.Forms page listing reviews from a ComicReviewsViewModel. It hides the list header when
 * there is no rating average or series reviews are shown, and it wires list events in OnAttached
 * and unhooks them in OnDetached. Selection is cleared, and each appearing row is handed to the
 * view model's load-more command.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComicReviewsView : ContentPageBase<ComicReviewsViewModel>
    {
        public ComicReviewsView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

        }
        protected override void OnAppearing() 
        {
            base.OnAppearing();
            if (ViewModel.RateStatistics == null || ViewModel.RateStatistics.RateAvg == 0 || ViewModel.ReviewsToShow == Common.CommonEnums.ReviewsToShow.Serie)
                reviewList.Header = null;
        }

        protected override void OnAttached()
        {
            reviewList.ItemSelected += ReviewList_ItemSelected;
            reviewList.ItemAppearing += ReviewList_ItemAppearing;
        }


        protected override void OnDetached()
        {
            reviewList.ItemSelected -= ReviewList_ItemSelected;
            reviewList.ItemAppearing -= ReviewList_ItemAppearing;
        }

        /// <summary>
        /// Clearing the selection keeps no row highlighted and lets the same row be tapped again.
        /// </summary>
        private void ReviewList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void ReviewList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Runs for every row that scrolls into view, so the command receives each item and
            // must tolerate repeated calls.
            ViewModel.LoadMoreItemCommand.Execute(e.Item);
        }
    }
}
