using Xamarin.Forms;
using Selritro.Core.ViewModel;

namespace Selritro.Core.Views.Controls
{
	public partial class ComicDetailControlView : StackLayout
	{
        /// <summary>
        /// Builds a new review view on every call, so no instance is shared between items.
        /// </summary>
        private object LoadDataTemplate()
        {
            var comicReviewView = new ComicReviewView();
            comicReviewView.SetValue(ComicReviewView.ShowIssueNumberProperty, false);
            comicReviewView.MaxLines = 3;
            // Both commands are read from the page's BindingContext, not from the review view's
            // own.
            comicReviewView.SetBinding(ComicReviewView.UserTapCommandProperty, new Binding("BindingContext.NavigateToUserProfileCommand", source: contentPage));
            comicReviewView.SetBinding(ComicReviewView.ItemTapCommandProperty, new Binding("BindingContext.NavigateToAllReviewsCommand", source: contentPage));
            return comicReviewView;
        }
    }
}
