/*
 * Shows a comment list page that pads its bottom row and add button for the platform safe area,
 * hooks list events only while attached with a view model, requests more comments when the last
 * loaded one appears, and clears each selection.
 */
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListCommentsView : Base.ContentPageBase<ListCommentsViewModel>
    {
        public ListCommentsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // Bottom bar padding.
            if (Common.CommonSettings.BottomSafeSpace > 0)
            {
                // Adds the safe space to the row's existing height; for example, a 50 row with 34
                // of safe space becomes 84.
                contentGrid.RowDefinitions[2].Height = new GridLength(contentGrid.RowDefinitions[2].Height.Value + Common.CommonSettings.BottomSafeSpace);
                addComment.Margin = new Thickness(0, 0, 0, Common.CommonSettings.BottomSafeSpace);
            }
        }

        /// <summary>
        /// OnDetached removes these handlers under the same check, so attach and detach stay
        /// paired.
        /// </summary>
        protected override void OnAttached()
        {
            if (ViewModel != null)
            {
                commentListView.ItemAppearing += Comment_ItemAppearing;
                commentListView.ItemSelected += CommentListView_ItemSelected;
            }
        }

        protected override void OnDetached()
        {
            if (ViewModel != null)
            {
                commentListView.ItemAppearing -= Comment_ItemAppearing;
                commentListView.ItemSelected -= CommentListView_ItemSelected;
            }
        }

        private void Comment_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while busy stops a second load from starting before the first one finishes.
            if (ViewModel.IsBusy || ViewModel.Comments == null)
            {
                return;
            }

            //Check if the last item is visible
            if (e.Item == ViewModel.Comments[ViewModel.Comments.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        private void CommentListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row fire ItemSelected
            // again.
            commentListView.SelectedItem = null;
        }
    }
}
