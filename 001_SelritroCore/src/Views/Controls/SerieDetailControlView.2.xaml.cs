using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class SerieDetailControlView : StackLayout
    {
        DataTemplate CreateReviewTemplate ()
        {
            // The template is a factory, so each review in the list gets its own view instance.
            return new DataTemplate (() => {
                var review = new ComicReviewView ();
                review.SetValue (ComicReviewView.ShowIssueNumberProperty, false);
                review.MaxLines = 3;
                // These bind to contentPage's BindingContext because each review's own
                // BindingContext is its review item.
                review.SetBinding (ComicReviewView.UserTapCommandProperty, new Binding ("BindingContext.NavigateToUserProfileCommand", source: contentPage));
                review.SetBinding (ComicReviewView.ItemTapCommandProperty, new Binding ("BindingContext.NavigateToAllReviewsCommand", source: contentPage));
                return review;
            });
        }
    }
}
