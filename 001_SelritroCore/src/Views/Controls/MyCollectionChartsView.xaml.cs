/*
 * Shows three chart cards (evolution, purchases, distribution) in a horizontally snapping
 * CollectionView, with a dot indicator and a bindable command that each card's "view more" action
 * forwards to. The first MyCollectionSection binding context creates the three card sections, all
 * sharing that context's Statistics and Content. Later contexts replace a card only when
 * IsUnlimited is true and the data its chart depends on differs from the previous context's data.
 * ReadingsChanged, PurchasesChanged and DistributionChanged make those comparisons against
 * snapshot fields that are refreshed after every section context. Card templates are rebuilt on
 * each size allocation, so card width follows the view width.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.DataTemplateSelectors;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    public class MyCollectionChartsView : MyCollectionWidgetBaseView
    {
        /// <summary>
        /// Consumers bind this to receive a chart card's "view more" tap; leaving it unset is
        /// allowed because execution is null-conditional.
        /// </summary>
        public static readonly BindableProperty SelectedChartCommandProperty =
            BindableProperty.Create(nameof(SelectedChartCommand), typeof(ICommand), typeof(MyCollectionChartsView));

        readonly CollectionView carousel;
        readonly IndicatorView indicator;
        /// <summary>
        /// These three snapshots hold the data from the last bound section and are only read by the
        /// change checks during the next binding context change.
        /// </summary>
        MyCollectionStadistics previousStatistics;
        List<ReadingStatisticsMonth> previousReadings;
        List<ChartEntry<double, int>> previousPurchases;

        public MyCollectionChartsView()
        {
            HeightRequest = 228;

            // The Header and Footer spacers read Margin before it is reset to zero further down,
            // so the first and last cards are inset by the margin in effect at this point while
            // the list itself spans the full width. Moving the reset above this line would make
            // both spacers zero-wide.
            carousel = new CollectionView
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
                {
                    SnapPointsType = SnapPointsType.MandatorySingle,
                    SnapPointsAlignment = SnapPointsAlignment.Center,
                    ItemSpacing = 10,
                },
                Header = new BoxView() { WidthRequest = Margin.Left },
                Footer = new BoxView() { WidthRequest = Margin.Right }
            };
            var systemService = DependencyService.Get<ISystemService>();
            // On iOS 15 or later every item is measured on its own. Everywhere else all items take
            // the size measured for the first one.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS && systemService.GetOSVersionInt() >= 15)
            {
                carousel.ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems;
            }
            else
            {
                carousel.ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem;
            }
            // A CollectionView has no IndicatorView link, so this handler moves the selected dot
            // by hand, and the dot count is set where the items are created.
            carousel.Scrolled += Carousel_Scrolled;
            Margin = new Thickness(0);

            indicator = new IndicatorView()
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 10),
                IndicatorColor = ColorHelper.Theme("CarouselIndicator"),
                SelectedIndicatorColor = ColorHelper.Theme("CarouselSelectedIndicator"),
                IndicatorSize = 8,
            };

            // The carousel and indicator share one star row; the indicator, added second and
            // aligned to the end, is drawn over the bottom of the cards.
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(carousel, Content.RowDefinitions.Count - 1);
            Grid.SetRow(indicator, Content.RowDefinitions.Count - 1);
            Content.Children.Add(carousel);
            Content.Children.Add(indicator);
        }

        public ICommand SelectedChartCommand
        {
            get { return (ICommand)GetValue(SelectedChartCommandProperty); }
            set { SetValue(SelectedChartCommandProperty, value); }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Skips allocations where the width is still -1, which happens before layout has
            // produced a real size.
            if (width > -1)
            {
                // Cards take 88% of the view width, leaving part of the neighbouring card visible.
                // For example, a width of 400 gives 352-unit cards.
                var templateWidth = (double)(width * 0.88);
                // A new selector replaces the old one on every real allocation, so cards created
                // from it afterwards use the current width. Each card's command calls back into
                // this view.
                carousel.ItemTemplate = new MyCollectionTemplateSelector
                {
                    ChartsEvolutionTemplate = new DataTemplate(() =>
                    {
                        return new MyCollectionEvolutionView
                        {
                            WidthRequest = templateWidth,
                            ViewMoreCommand = new Command(() => SelectedChartCommandExecute())
                        };
                    }),
                    ChartsPurchasesTemplate = new DataTemplate(() =>
                    {
                        return new MyCollectionPurchasesView
                        {
                            WidthRequest = templateWidth,
                            ViewMoreCommand = new Command(() => SelectedChartCommandExecute())
                        };
                    }),
                    ChartsDistributionTemplate = new DataTemplate(() =>
                    {
                        return new MyCollectionDistributionView
                        {
                            WidthRequest = templateWidth,
                            ViewMoreCommand = new Command(() => SelectedChartCommandExecute())
                        };
                    })
                };
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Contexts that are not a MyCollectionSection are ignored, and the snapshots stay as
            // they were.
            if (BindingContext is MyCollectionSection section)
            {
                // Only the first section context creates items; later contexts keep the same
                // collection and at most replace entries in it.
                if (carousel.ItemsSource == null)
                {
                    var itemsSource = new ObservableCollection<MyCollectionSection>
                    {
                        new MyCollectionSection(CommonEnums.MyCollectionSectionType.ChartsEvolution, section.Statistics, section.Content),
                        new MyCollectionSection(CommonEnums.MyCollectionSectionType.ChartsPurchases, section.Statistics, section.Content),
                        new MyCollectionSection(CommonEnums.MyCollectionSectionType.ChartsDistribution, section.Statistics, section.Content)
                    };
                    indicator.Count = itemsSource.Count;
                    carousel.ItemsSource = itemsSource;
                }
                else if (CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    // Entries are replaced through the indexer, so the ObservableCollection raises
                    // a Replace change for that one card instead of resetting the whole list.
                    var itemsSource = carousel.ItemsSource as ObservableCollection<MyCollectionSection>;
                    for (int i = 0; i < itemsSource.Count; i++)
                    {
                        // The evolution chart is refreshed when either the monthly readings or the
                        // purchases differ. ReadingList may be null, in which case null is
                        // compared.
                        if (itemsSource[i].Type == CommonEnums.MyCollectionSectionType.ChartsEvolution &&
                            (ReadingsChanged(section.Content.ReadingList?.Statistics.MonthlyReadComicsCount) || PurchasesChanged(section.Content.Comic.Addings)))
                        {
                            itemsSource[i] = new MyCollectionSection(CommonEnums.MyCollectionSectionType.ChartsEvolution, section.Statistics, section.Content);
                        }
                        else if (itemsSource[i].Type == CommonEnums.MyCollectionSectionType.ChartsPurchases && 
                                 PurchasesChanged(section.Content.Comic.Addings))
                        {
                            itemsSource[i] = new MyCollectionSection(CommonEnums.MyCollectionSectionType.ChartsPurchases, section.Statistics, section.Content);
                        }
                        else if (itemsSource[i].Type == CommonEnums.MyCollectionSectionType.ChartsDistribution && DistributionChanged(section.Statistics))
                        {
                            itemsSource[i] = new MyCollectionSection(CommonEnums.MyCollectionSectionType.ChartsDistribution, section.Statistics, section.Content);
                        }
                    }
                }
                // Snapshots are taken after the comparisons, and even when the user is not
                // unlimited, so every check compares against the section bound immediately before.
                previousStatistics = section.Statistics;
                previousReadings = section.Content.ReadingList?.Statistics.MonthlyReadComicsCount;
                previousPurchases = section.Content.Comic.Addings;
            }
        }

        private void Carousel_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Android uses the first visible item index and other platforms the center item index
            // to pick the highlighted dot.
            indicator.Position = Xamarin.Forms.Device.RuntimePlatform == Device.Android ? 
                e.FirstVisibleItemIndex : e.CenterItemIndex;
        }

        private bool ReadingsChanged(List<ReadingStatisticsMonth> newReadings)
        {
            // If either list is null, the result is "changed" only when exactly one is null; two
            // nulls count as unchanged.
            if (previousReadings == null || newReadings == null)
            {
                return previousReadings != newReadings;
            }
            if (previousReadings.Count != newReadings.Count)
            {
                return true;
            }
            // Months are compared pairwise by index on ReadComicsCount only. For example, counts
            // [3, 5] against [3, 6] report a change at index 1.
            for (int i = 0; i < newReadings.Count; i++)
            {
                if (newReadings[i].ReadComicsCount != previousReadings[i].ReadComicsCount)
                {
                    return true;
                }
            }
            return false;
        }

        private bool PurchasesChanged(List<ChartEntry<double, int>> newPurchases)
        {
            // A count difference alone is a change. Otherwise entries are compared pairwise by
            // both Value and Label, so a relabelled entry with the same value also counts.
            if (previousPurchases.Count != newPurchases.Count)
            {
                return true;
            }
            for (int i = 0; i < newPurchases.Count; i++)
            {
                if (newPurchases[i].Value != previousPurchases[i].Value ||
                    newPurchases[i].Label != previousPurchases[i].Label)
                {
                    return true;
                }
            }
            return false;
        }

        private bool DistributionChanged(MyCollectionStadistics newStatistics)
        {
            // Only the OneShots and Collections totals decide whether the distribution card is
            // replaced; other statistics fields are not compared.
            return newStatistics.OneShots != previousStatistics.OneShots ||
                newStatistics.Collections != previousStatistics.Collections;
        }

        #region Commands

        private void SelectedChartCommandExecute()
        {
            // The shared command receives no parameter, so a consumer cannot tell from it which
            // chart card was tapped.
            SelectedChartCommand?.Execute(null);
        }

        #endregion
    }
}
