/*
 * Shows the latest dedications as one row of square images, or a bordered "no dedications" message
 * when there are none. Both views start hidden and share one row of the inherited Content grid.
 * When a MyCollectionSection is bound, OnBindingContextChanged makes the gallery or the message
 * visible. As with the comics widget, ItemsSource is not reassigned when the new LastAdded list
 * matches the previous one by Id order.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Selritro.Core.Converters;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Displays a list of dedications received by the user.
    /// </summary>
    public class MyCollectionGalleryView : MyCollectionWidgetView
    {
        private readonly AutoExpandableGridView gallery;

        private readonly Frame emptyMessageContainer;

        /// <summary>
        /// Set after every section bind, including empty ones, so a later non-empty list differs by
        /// count and is shown.
        /// </summary>
        private List<CollectionItem> previousGallery;

        public MyCollectionGalleryView()
        {
            Title = Strings.Strings.Dedications;

            // The row is added before either child, so the gallery and the message get the same
            // row index and overlap in one cell.
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // Hidden until the first bind decides between gallery and message; the grid is set to
            // one row of 100-wide square items with 3 to 10 columns.
            gallery = new AutoExpandableGridView
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-6, 0),
                MinColumns = 3,
                MaxColumns = 10,
                ItemWidthRequest = 100,
                CoverAspectRatio = 1,
                SpacingRequest = 10,
                MaxRows = 1,
                OneRowCenterAlign = true,
                ItemTemplate = new DataTemplate(() =>
                    {
                        var cover = new Image
                        {
                            Aspect = Aspect.AspectFill,
                            BackgroundColor = ColorHelper.Theme("CoverBackGrey")
                        };
                        // Same binding as the comic covers, but with converter parameter 5.
                        cover.SetBinding(Image.SourceProperty, new Binding("SafeImage", converter: new ImageStringToUrlConverter(), converterParameter: 5));
                        return cover;
                    })
            };
            Grid.SetRow(gallery, Content.RowDefinitions.Count - 1);
            Content.Children.Add(gallery);

            // Padding 1 leaves a one-unit gap between the frame's edge and the label inside it.
            emptyMessageContainer = new Frame
            {
                IsVisible = false,
                HeightRequest = 46,
                Margin = new Thickness(0, 12, 0, 6),
                CornerRadius = 4,
                BorderColor = ColorHelper.Theme("EmptyLight"),
                Padding = 1,
                HasShadow = false
            };
            
            var noDedications = new Label
            {
                FontSize = 16,
                BackgroundColor = ColorHelper.Theme("WidgetBackground"),
                TextColor = ColorHelper.Theme("EmptyDarker"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Strings.Strings.NoDedicationsYet
            };

            emptyMessageContainer.Content = noDedications;

            Grid.SetRow(emptyMessageContainer, Content.RowDefinitions.Count - 1);
            Content.Children.Add(emptyMessageContainer);
        }

        public ICommand SelectedItemCommand
        {
            get => gallery.SelectedItemCommand;
            set => gallery.SelectedItemCommand = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section)
            {
                if (section.Content.Gallery.LastAdded.Count > 0)
                {
                    // Visibility is switched only when the list has changed. An unchanged
                    // non-empty list keeps the state set by the earlier bind; a previous empty
                    // list differs by count, so the gallery is shown again.
                    if (GalleryChanged(section.Content.Gallery.LastAdded))
                    {
                        gallery.ItemsSource = section.Content.Gallery.LastAdded;
                        emptyMessageContainer.IsVisible = false;
                        gallery.IsVisible = true;
                    }
                }
                else
                {
                    // ItemsSource is cleared along with hiding the gallery, so it does not keep
                    // the old items.
                    gallery.IsVisible = false;
                    gallery.ItemsSource = null;
                    emptyMessageContainer.IsVisible = true;
                }
                previousGallery = section.Content.Gallery.LastAdded;
            }
        }

        private bool GalleryChanged(List<CollectionItem> newGallery)
        {
            // A null previous list or a different count means changed; otherwise the Ids are
            // compared in order, so a reordering also counts as a change.
            if (previousGallery == null || previousGallery.Count != newGallery.Count)
            {
                return true;
            }
            for (int i = 0; i < newGallery.Count; i++)
            {
                if (newGallery[i].Id != previousGallery[i].Id)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
