/*
 * Renders a list of collection items as a horizontal row of GenericCollectionItemView children,
 * rebuilt whenever ItemsSource receives a different list instance. The tap commands, item width
 * and issue flag are copied into each child at the moment of that rebuild, so they should be set
 * before ItemsSource; later changes to them do not reach existing children. The display type for
 * the whole row is picked from the first item alone. The first and last children get extra outer
 * margin from FirstElementSpacing and LastElementSpacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenericCollectionItemType = Selritro.Core.Views.Controls.GenericCollectionItemView.CollectionItemViewType;
using Xamarin.Forms;
using System.Windows.Input;
using Selritro.Core.Models;

namespace Selritro.Core.Views.Controls
{
    public class CollectionStackLayoutView : StackLayout
    {
        /// <summary>
        /// Left margin of the first child, applied only during a rebuild, so changing it afterwards
        /// has no effect until ItemsSource changes.
        /// </summary>
        public double FirstElementSpacing { get; set; } = 16;

        /// <summary>
        /// Right margin of the last child; a list of one item never receives it, because that
        /// single item takes the first-item branch.
        /// </summary>
        public double LastElementSpacing { get; set; } = 16;

        public CollectionStackLayoutView() : base()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }

        /// <summary>
        /// Assigning a new list here is the only trigger for rebuilding the children; see
        /// OnItemsSourceChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(List<CollectionItem>), typeof(CollectionStackLayoutView), new List<CollectionItem>(),
            propertyChanged: OnItemsSourceChanged, defaultBindingMode: BindingMode.TwoWay);

        public List<CollectionItem> ItemsSource
        {
            get => (List<CollectionItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create(
            nameof(ItemTapCommand), typeof(ICommand), typeof(CollectionStackLayoutView), null, defaultBindingMode: BindingMode.TwoWay);

        public ICommand ItemTapCommand
        {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        public static readonly BindableProperty IOwnedTapCommandProperty = BindableProperty.Create(
            nameof(IOwnedTapCommand), typeof(ICommand), typeof(CollectionStackLayoutView), null, defaultBindingMode: BindingMode.TwoWay);

        public ICommand IOwnedTapCommand
        {
            get => (ICommand)GetValue(IOwnedTapCommandProperty);
            set => SetValue(IOwnedTapCommandProperty, value);
        }

        /// <summary>
        /// Forwarded to every child as its width at rebuild time; the default 0.0 is passed on
        /// unchanged.
        /// </summary>
        public static readonly BindableProperty ItemWidthRequestProperty = BindableProperty.Create(
            nameof(ItemWidthRequest), typeof(double), typeof(CollectionStackLayoutView), 0.0, defaultBindingMode: BindingMode.TwoWay);

        public double ItemWidthRequest
        {
            get => (double)GetValue(ItemWidthRequestProperty);
            set => SetValue(ItemWidthRequestProperty, value);
        }

        public static readonly BindableProperty ShowIHaveItButtonExpandedProperty = BindableProperty.Create(
            nameof(ShowIHaveItButtonExpanded), typeof(bool), typeof(CollectionStackLayoutView), false, defaultBindingMode: BindingMode.TwoWay);

        public bool ShowIHaveItButtonExpanded
        {
            get => (bool)GetValue(ShowIHaveItButtonExpandedProperty);
            set => SetValue(ShowIHaveItButtonExpandedProperty, value);
        }

        /// <summary>
        /// Defaults to true, unlike the other flag, and is handed to each child as showIssues.
        /// </summary>
        public static readonly BindableProperty ShowIssuesProperty = BindableProperty.Create(
            nameof(ShowIssues), typeof(bool), typeof(CollectionStackLayoutView), true, defaultBindingMode: BindingMode.TwoWay);

        public bool ShowIssues
        {
            get => (bool)GetValue(ShowIssuesProperty);
            set => SetValue(ShowIssuesProperty, value);
        }

        /// <summary>
        /// Compared against 5001 when the row type is chosen, and read only at rebuild time like
        /// the other settings.
        /// </summary>
        public static readonly BindableProperty ListIdProperty = BindableProperty.Create(
            nameof(ListId), typeof(int), typeof(CollectionStackLayoutView), 0, defaultBindingMode: BindingMode.TwoWay);

        public int ListId
        {
            get => (int)GetValue(ListIdProperty);
            set => SetValue(ListIdProperty, value);
        }

        /// <summary>
        /// Clears and repopulates Children. A null value or the same reference as before leaves the
        /// current children untouched; an empty list clears them and adds nothing.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var instance = (CollectionStackLayoutView)bindable;
                if (newValue != null && newValue != oldValue)
                {
                    var list = (List<CollectionItem>)newValue;

                    instance.Children.Clear();
                    // Reset to Comic on every rebuild; only the first item can change it, and the
                    // chosen value then applies to every later item too.
                    var viewType = GenericCollectionItemType.Comic;

                    var index = 1;
                    foreach (var item in list)
                    {
                        // Type selection happens only here. With ListId 5001 the type stays Comic.
                        // Otherwise ShowIHaveItButtonExpanded wins over item data and gives
                        // ComicLite; then TypeId 0, or an issue number containing TOMO after
                        // upper-casing, gives Collection; TypeId 2 gives Gallery; any other TypeId
                        // keeps Comic.
                        if (index == 1)
                        {
                            if (instance.ListId != 5001)
                            {
                                if (instance.ShowIHaveItButtonExpanded)
                                {
                                    viewType = GenericCollectionItemType.ComicLite;
                                }
                                else if (item.TypeId == 0 || (item.IssueNumber?.ToUpper().Contains("TOMO") ?? false))
                                {
                                    viewType = GenericCollectionItemType.Collection;
                                }
                                else if (item.TypeId == 2)
                                {
                                    viewType = GenericCollectionItemType.Gallery;
                                }
                            }
                            // Example: three items with default spacing get margins (16,0,0,0),
                            // then (0,0,0,0), then (0,0,16,0).
                            instance.Children.Add(
                                new GenericCollectionItemView(item, viewType, instance.ItemTapCommand, instance.IOwnedTapCommand, instance.ItemWidthRequest, false, false, false,
                                                              showIssues: instance.ShowIssues)
                                {
                                    Margin = new Thickness(instance.FirstElementSpacing, 0, 0, 0)
                                });
                        }
                        else if (index == list.Count())
                        {
                            instance.Children.Add(
                                new GenericCollectionItemView(item, viewType, instance.ItemTapCommand, instance.IOwnedTapCommand, instance.ItemWidthRequest, false, false, false,
                                                              showIssues: instance.ShowIssues)
                                {
                                    Margin = new Thickness(0, 0, instance.LastElementSpacing, 0)
                                });
                        }
                        else
                        {
                            instance.Children.Add(
                                new GenericCollectionItemView(item, viewType, instance.ItemTapCommand, instance.IOwnedTapCommand, instance.ItemWidthRequest, false, false, false,
                                                              showIssues: instance.ShowIssues)
                                {
                                    Margin = new Thickness(0, 0, 0, 0)
                                });
                        }
                        // The counter is 1-based so it can be compared directly with the list
                        // count to spot the last item.
                        index = index + 1;
                    }
                }
            }
        }
    }
}
