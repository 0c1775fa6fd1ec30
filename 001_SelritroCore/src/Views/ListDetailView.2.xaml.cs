using Selritro.Core.ViewModel;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class ListDetailView : Base.ContentPageBase<ListDetailViewModel>
    {
        /// <summary>
        /// Keeps the bar's current RGB and replaces only the alpha. Xamarin.Forms Color components
        /// run from 0 to 1, so value 0 hides the background and 1 makes it opaque.
        /// </summary>
        private void maf(double value)
        {
            navBar.BackgroundColor = Color.FromRgba(navBar.BackgroundColor.R, navBar.BackgroundColor.G, navBar.BackgroundColor.B, value);
        }

        /// <summary>
        /// Page resources take precedence over application resources. Returns null when neither
        /// dictionary has the key.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        private DataTemplate CreateHeaderCoverTemplate()
        {
            return new DataTemplate(() =>
            {
                var cover = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                // If the converter key is not found, the cast yields null and the binding applies
                // no conversion.
                cover.SetBinding(Image.SourceProperty, new Binding("SafeCover", converter: FindResource("ImageStringToUrlConverter") as IValueConverter, converterParameter: "0"));
                return cover;
            });
        }

        private DataTemplate CreateComicTemplate()
        {
            return new DataTemplate(() => new ListComicView());
        }

        private DataTemplate CreateCommentTemplate()
        {
            return new DataTemplate(() =>
            {
                var comment = new UserCommentView();
                // The source is contentPage, so the command comes from the page's view model
                // rather than the comment's own binding context.
                comment.SetBinding(UserCommentView.UserTapCommandProperty, new Binding("BindingContext.NavigateToUserProfileCommand", source: contentPage));
                return comment;
            });
        }
    }
}
