/*
 * Shows the most recently added comics as a single row of cover images and exposes the grid's
 * selection command to its host. Each time the binding context becomes a MyCollectionSection, the
 * new LastAdded list is compared with the one seen on the previous bind, item by item by Id.
 * ItemsSource is reassigned only when the two lists differ, so binding the same content again does
 * not rebuild the covers.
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
    /// Displays a list of comics owned by the user.
    /// </summary>
    public class MyCollectionComicsView : MyCollectionWidgetView
    {
        private readonly AutoExpandableGridView comics;

        /// <summary>
        /// Holds the list from the last bind so ComicsChanged can compare against it; it stays null
        /// until the first section is bound.
        /// </summary>
        private List<CollectionItem> previousComics;

        public MyCollectionComicsView()
        {
            Title = Strings.Strings.MyComics;
            // The grid is set to one row of 60-wide items with 5 to 10 columns and 6 spacing, and
            // the negative horizontal margin extends it 6 units past each side of the widget
            // content.
            comics = new AutoExpandableGridView
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-6, 0),
                MinColumns = 5,
                MaxColumns = 10,
                ItemWidthRequest = 60,
                SpacingRequest = 6,
                MaxRows = 1,
                OneRowCenterAlign = true,
                ItemTemplate = new DataTemplate(() =>
                    {
                        var cover = new Image
                        {
                            Aspect = Aspect.AspectFill,
                            BackgroundColor = ColorHelper.Theme("CoverBackGrey")
                        };
                        // Each cover binds its Source to the item's SafeImage through
                        // ImageStringToUrlConverter with parameter 0.
                        cover.SetBinding(Image.SourceProperty, new Binding("SafeImage", converter: new ImageStringToUrlConverter(), converterParameter: 0));
                        return cover;
                    })
            };
            
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(comics, Content.RowDefinitions.Count - 1);
            Content.Children.Add(comics);
        }

        public ICommand SelectedItemCommand
        {
            get => comics.SelectedItemCommand;
            set => comics.SelectedItemCommand = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section)
            {
                if (ComicsChanged(section.Content.Comic.LastAdded))
                {
                    comics.ItemsSource = section.Content.Comic.LastAdded;
                }
                // Stored on every bind, changed or not, so the next comparison always uses the
                // latest list.
                previousComics = section.Content.Comic.LastAdded;
            }
        }

        private bool ComicsChanged(List<CollectionItem> newComics)
        {
            // A null previous list or a different count counts as a change. Otherwise the Ids are
            // compared in order, so a reordering also counts: [1, 2] against [2, 1] returns true
            // at index 0.
            if (previousComics == null || previousComics.Count != newComics.Count)
            {
                return true;
            }
            for (int i = 0; i < newComics.Count; i++)
            {
                if (newComics[i].Id != previousComics[i].Id)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
