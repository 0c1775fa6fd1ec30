/*
 * Code-behind for the My Collection page that turns each section in the view model's Sections into
 * a widget stacked in its own row of sectionsGrid. The constructor builds the widgets at once when
 * Sections exists, and ViewModel_ModelLoaded rebuilds them after each model load.
 * Sections_CollectionChanged handles in-place replacements by rebinding or swapping a single
 * widget rather than rebuilding everything. Both SetContents and ReplaceWidget assume that a
 * widget's index in sectionsGrid.Children equals its row index, and they keep the two lists in
 * step. Users who are not unlimited also get an ad row appended to contentGrid.
 */
using System;
using System.Collections.Specialized;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Views.Controls;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.MyCollection.Controls;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Effects;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCollectionView : ContentPageBase<MyCollectionViewModel>
    {
        /// <summary>
        /// Builds the page in a fixed order: XAML first, so navBar, contentScroll and the grids
        /// exist before anything touches them. Then come the widgets and the Sections subscription
        /// (only when Sections is non-null), the optional ad row, and finally the ModelLoaded
        /// subscription.
        /// </summary>
        public MyCollectionView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // Hands navBar and contentScroll to the base class helper that pairs them.
            SetFullHideableNavBar(navBar, contentScroll);
            if (ViewModel.Sections != null) {
                SetContents();
                ViewModel.Sections.CollectionChanged += Sections_CollectionChanged;
            }

            if (!CommonSettings.CurrentUserLogged.IsUnlimited)
            {
                SetAdZone();
            }

            ViewModel.ModelLoaded += ViewModel_ModelLoaded;
        }

        /// <summary>
        /// Detaches both handlers that the constructor and ViewModel_ModelLoaded attach. It always
        /// passes true to the base, whatever clearContext was.
        /// </summary>
        public override void OnDestroyed(bool clearContext = false)
        {
            ViewModel.ModelLoaded -= ViewModel_ModelLoaded;
            if (ViewModel.Sections != null) {
                ViewModel.Sections.CollectionChanged -= Sections_CollectionChanged;
            }
            base.OnDestroyed(true);
        }

        /// <summary>
        /// Runs after the model loads. If Sections is still null at that point, nothing is built or
        /// subscribed.
        /// </summary>
        void ViewModel_ModelLoaded(object sender, EventArgs e)
        {
            if (ViewModel.Sections != null) {
                // Removing before adding keeps the handler attached at most once on this
                // collection. Removing a handler that was never attached does nothing.
                ViewModel.Sections.CollectionChanged -= Sections_CollectionChanged;
                ViewModel.Sections.CollectionChanged += Sections_CollectionChanged;
                SetContents();
            }
        }

        /// <summary>
        /// Only Replace is handled here. Add, Remove, Move and Reset are ignored, so such changes
        /// show up only after the next SetContents.
        /// </summary>
        void Sections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Uses only the first old and first new item, so a replace of several items
                // updates just one widget.
                MyCollectionSection currentSection = (MyCollectionSection)e.OldItems[0];
                MyCollectionSection newSection = (MyCollectionSection)e.NewItems[0];

                // Finds the widget whose BindingContext is the replaced section, compared with ==.
                // The index found is reused as the row index in ReplaceWidget.
                for (int i = 0; i < sectionsGrid.Children.Count; i++)
                {
                    if (sectionsGrid.Children[i].BindingContext == currentSection)
                    {
                        // ReadingList and ReadingListAllRead need different widget classes, so a
                        // switch between them replaces the view. A replacement of the same type
                        // only rebinds it. Any other type change leaves the old widget in place.
                        if (
                            currentSection.Type == CommonEnums.MyCollectionSectionType.ReadingList &&
                            newSection.Type == CommonEnums.MyCollectionSectionType.ReadingListAllRead
                        ) {
                            ReplaceWidget(i, CreateReadingListAllReadWidget(newSection));
                        } else if (
                            currentSection.Type == CommonEnums.MyCollectionSectionType.ReadingListAllRead &&
                            newSection.Type == CommonEnums.MyCollectionSectionType.ReadingList
                        ) {
                            ReplaceWidget(i, CreateReadingListProWidget(newSection));
                        } else if (currentSection.Type == newSection.Type)
                        {
                            sectionsGrid.Children[i].BindingContext = newSection;
                        }

                        // Stops at the first match, so only one widget is updated even if several
                        // share that section.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called once, from the constructor, so contentGrid gains exactly one Auto-height row
        /// below its existing rows.
        /// </summary>
        void SetAdZone()
        {
            contentGrid.RowDefinitions.Add(new RowDefinition {
                Height = GridLength.Auto
            });

            AdZoneView adView = new AdZoneView {
                ShowAd = true
            };

            // Count - 1 is the row just added. For example, a grid with 2 rows gets row 2 for the
            // ad.
            Grid.SetRow(adView, contentGrid.RowDefinitions.Count - 1);

            contentGrid.Children.Add(adView);
        }

        void SetContents()
        {
            // Iterates backwards so that RemoveAt does not shift the indices still to be visited.
            // The row at the same index is removed with each widget, which keeps child and row
            // indices aligned. Children of other types stay, along with their rows.
            for (int i = sectionsGrid.Children.Count - 1; i >= 0; i--)
            {
                if (sectionsGrid.Children[i] is MyCollectionWidgetBaseView)
                {
                    sectionsGrid.Children.RemoveAt(i);
                    sectionsGrid.RowDefinitions.RemoveAt(i);
                }
            }

            // Sections are laid out in collection order, one row each.
            foreach (var section in ViewModel.Sections)
            {
                View contentView = null;
                // Section types without a case leave contentView null and add neither a row nor a
                // child.
                switch (section.Type) {
                case CommonEnums.MyCollectionSectionType.Collections:
                    contentView = new MyCollectionCollectionsView {
                        ViewMoreCommand = ViewModel.NavigateToMyCollectionsCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.Comics:
                    contentView = new MyCollectionComicsView {
                        ViewMoreCommand = ViewModel.NavigateToMyComicsCommand,
                        SelectedItemCommand = ViewModel.SelectedItemCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.Search:
                    contentView = new MyCollectionSearchView {
                        ViewMoreCommand = ViewModel.GoToSearchViewCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.ReadingList:
                    contentView = CreateReadingListProWidget(section);

                    break;
                case CommonEnums.MyCollectionSectionType.ReadingListAllRead:
                    contentView = CreateReadingListAllReadWidget(section);

                    break;
                case CommonEnums.MyCollectionSectionType.ReadingListBasic:
                    contentView = new MyCollectionReadingListBasicView {
                        ViewMoreCommand = ViewModel.NavigateToReadingListCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.ReadingStatistics:
                    contentView = new MyCollectionReadingStatisticsView {
                        ViewMoreCommand = ViewModel.NavigateToReadingStatisticsCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.Charts:
                    contentView = new MyCollectionChartsView {
                        SelectedChartCommand = CommonSettings.CurrentUserLogged.IsUnlimited ? null : ViewModel.ShowStatisticsProPopupCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.Gallery:
                    contentView = new MyCollectionGalleryView {
                        ViewMoreCommand = ViewModel.NavigateToMyGalleryCommand,
                        SelectedItemCommand = ViewModel.SelectedItemCommand,
                        BindingContext = section
                    };

                    break;
                case CommonEnums.MyCollectionSectionType.BasicBanner:
                    contentView = new MyCollectionBasicBannerView {
                        ViewMoreCommand = ViewModel.NavigateToSubscribeCommand,
                        BindingContext = section
                    };

                    break;
                }

                if (contentView != null) {
                    // A HeightRequest above -1 becomes a fixed row height; for example, 220 gives
                    // a 220-unit row. The default of -1 gives Auto.
                    sectionsGrid.RowDefinitions.Add(new RowDefinition {
                        Height = contentView.HeightRequest > -1 ? contentView.HeightRequest : GridLength.Auto
                    });

                    // The new row is always last, so its index is Count - 1.
                    Grid.SetRow(contentView, sectionsGrid.RowDefinitions.Count - 1);

                    sectionsGrid.Children.Add(contentView);
                }
            }
        }

        /// <summary>
        /// Shared by SetContents and the Replace handler, so a ReadingList widget is wired the same
        /// way on both paths.
        /// </summary>
        MyCollectionReadingListProView CreateReadingListProWidget(
            MyCollectionSection bindingContext
        ) {
            return new MyCollectionReadingListProView {
                ViewMoreCommand = ViewModel.NavigateToReadingListCommand,
                MarkReadCommand = ViewModel.MarkReadCommand,
                SelectedItemCommand = ViewModel.SelectedItemCommand,
                BindingContext = bindingContext
            };
        }

        /// <summary>
        /// Like CreateReadingListProWidget, shared by both paths, but with only the view-more
        /// command.
        /// </summary>
        MyCollectionReadingListAllReadView CreateReadingListAllReadWidget(
            MyCollectionSection bindingContext
        ) {
            return new MyCollectionReadingListAllReadView {
                ViewMoreCommand = ViewModel.NavigateToReadingListCommand,
                BindingContext = bindingContext
            };
        }

        /// <summary>
        /// Puts the new widget in the same row and child slot as the old one, so the indices stay
        /// aligned.
        /// </summary>
        void ReplaceWidget(int widgetPosition, MyCollectionWidgetView newWidget) {
            Grid.SetRow(newWidget, widgetPosition);

            // Copies the new widget's HeightRequest into the row. If that is -1 (unset), the row
            // gets Auto height, like the rows built in SetContents.
            sectionsGrid.RowDefinitions[widgetPosition].Height = newWidget.HeightRequest > -1 ? newWidget.HeightRequest : GridLength.Auto;

            // Assigning through the indexer swaps the old child out at the same position instead
            // of appending.
            sectionsGrid.Children[widgetPosition] = newWidget;
        }
    }
}
