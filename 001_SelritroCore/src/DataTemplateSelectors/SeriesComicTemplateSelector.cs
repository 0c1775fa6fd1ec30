/*
 * Chooses the comic cell for a series screen from the screen's mode rather than from the item, by
 * reading the container's BindingContext as MySerieComicsCollectionViewModel and switching on its
 * Mode.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.DataTemplateSelectors
{
    public class SeriesComicTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OwnedComicTemplate { get; set; }
        public DataTemplate ReadComicTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item argument is ignored, so every item in one list gets the same template; the
            // container's BindingContext must be this view model or the cast throws.
            var viewModel = (MySerieComicsCollectionViewModel)container.BindingContext;
            switch (viewModel.Mode)
            {
                // The read and unread tabs use the read layout; all other modes show owned comics.
                case CommonEnums.SeriesComics.Read:
                case CommonEnums.SeriesComics.Unread:
                    return ReadComicTemplate;

                default:
                    return OwnedComicTemplate;
            }
        }
    }
}
