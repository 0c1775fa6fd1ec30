/*
 * Lazily loads more issues into the list bound to EditListComicsViewModel as the user scrolls to
 * its end, and clears the highlight after each tap. Both list handlers are hooked in OnAttached
 * and unhooked in OnDetached, so they run only between those two calls.
 */
using System;

using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditListComicsView : ContentPageBase<EditListComicsViewModel>
    {
        public EditListComicsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Before entering in the view
        /// </summary>
        protected override void OnAttached()
        {
            // Paired with the removals in OnDetached so that handlers do not stack up if the view
            // is attached more than once.
            issueList.ItemAppearing += IssueList_ItemAppearing;
            issueList.ItemSelected += IssueList_ItemSelected;
        }

        /// <summary>
        /// Before leaving the view
        /// </summary>
        protected override void OnDetached()
        {
            issueList.ItemAppearing -= IssueList_ItemAppearing;
            issueList.ItemSelected -= IssueList_ItemSelected;
        }

        /// <summary>
        /// Lazy Load on listview
        /// </summary>
        private void IssueList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ViewModel != null) {
                // The IsBusy guard stops repeated appearances of the last row from starting
                // overlapping loads, and the empty check keeps Count - 1 from indexing -1.
                if (ViewModel.IsBusy || ViewModel.ListIssues == null || ViewModel.ListIssues.Count == 0)
                    return;

                // Only the row that is currently last triggers a load; for example, with 20
                // issues, only the item at index 19 does.
                if (e.Item == ViewModel.ListIssues[ViewModel.ListIssues.Count - 1]) {
                    ViewModel.LoadMoreItemCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Clear ItemSelected
        /// </summary>
        private void IssueList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting the selection lets the same row be tapped again.
            issueList.SelectedItem = null;
        }
    }
}
