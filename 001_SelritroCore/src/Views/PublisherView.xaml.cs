/*
 * Shows a publisher's detail page: it fills a header and five cover grids from the view model's
 * publisher data and hides any section whose list is null or empty. It also animates a cover image
 * and a navigation bar whose background and title fade in as the content scrolls. The constructor
 * sizes the cover to span the nav bar and the header info, starts the nav bar fully transparent
 * and passes it with the scroll view to SetFullHideableNavBar. On iOS each scroll event updates
 * the parallax and header opacities directly, while the OnNavBarFinished override also updates the
 * parallax and sets the nav bar's final look from the scroll direction.
 */
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublisherView : ContentPageBase<PublisherViewModel>
    {
        // ################
        // CONSTANTS
        // ################

        private const int COLORED_NAV_BAR_THRESHOLD = 10;

        // ################
        // PRIVATE FIELDS
        // ################

        private readonly double headerHeight, parallaxSpace;
        /// <summary>
        /// Read once from application resources; only its alpha is changed here, so the nav bar
        /// keeps this hue while it fades.
        /// </summary>
        private readonly Color navBarBackgroundColor;

        // ################
        // CONSTRUCTORS, DECONSTRUCTORS
        // ################

        public PublisherView(IViewModel vm) : base(vm)
        {
            // defaults
            navBarBackgroundColor = (Color)Application.Current.Resources["BackgroundNegative"];

            // xaml initialization
            InitializeComponent();

            // view setup
            headerHeight = CommonSettings.NavigationBarHeight + headerInfo.HeightRequest;
            // The cover spans the nav bar plus the header info, e.g. a nav bar of 44 and a header
            // of 120 give 164.
            imageCover.HeightRequest = headerHeight;
            // Scroll range in which the parallax and header fading apply; with the numbers above
            // and a top safe space of 20 it is 144.
            parallaxSpace = headerHeight - CommonSettings.TopSafeSpace;

            // Starts invisible; OnNavBarFinished and UpdateHeaderVisibilities later raise the
            // background and title opacity.
            navBar.BackgroundColor = navBarBackgroundColor.SetOpacity(0);
            navBar.TitleOpacity = 0;
            SetFullHideableNavBar(navBar, contentScroll);

            // grid templates
            newestSeriesGrid.ItemTemplate = CreateCoverItemTemplate();
            // Each grid calls the factory, so no two grids share a DataTemplate instance.
            newestOneShotsGrid.ItemTemplate = CreateCoverItemTemplate();
            nextReleasesGrid.ItemTemplate = CreateCoverItemTemplate();
            ongoingSeriesGrid.ItemTemplate = CreateCoverItemTemplate();
            bestSeriesGrid.ItemTemplate = CreateCoverItemTemplate();

            // events
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS subscribes, so on other platforms the parallax changes only through
                // OnNavBarFinished and the header opacities are never updated.
                contentScroll.Scrolled += ContentScroll_Scrolled;
            }
        }

        /// <summary>
        /// Runs on every platform, including those that never subscribed.
        /// </summary>
        ~PublisherView()
        {
            // events
            contentScroll.Scrolled -= ContentScroll_Scrolled;
        }

        // ################
        // METHODS
        // ################

        protected override void OnViewModelLoaded(bool isRefresh)
        {
            // bind data
            PublisherDetail publisher = ViewModel.Publisher;

            // A zero count leaves the label as the XAML set it; a count of exactly 1 uses the
            // singular text, and 2 or more use the plural.
            if (publisher.ComicCount > 0)
            {
                publisherComics.Text = $"{CommonFunctions.GetFormattedNumber(publisher.ComicCount)} {(publisher.ComicCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";
                publisherComics.IsVisible = true;
            }

            // The title's visibility also serves as the "has items" flag tested on the next line;
            // the same pattern repeats for the next four sections.
            newestSeriesTitle.IsVisible = newestSeriesSubtitle.IsVisible = publisher.NewSeries != null && publisher.NewSeries.Items.Any();

            if (newestSeriesTitle.IsVisible)
            {
                newestSeriesGrid.ItemsSource = publisher.NewSeries.Items;

                // The "see more" link and its command are set only when the list reports further
                // pages.
                if (publisher.NewSeries.MorePages)
                {
                    seeMoreNewSeries.IsVisible = true;
                    seeMoreNewSeries.Command = ViewModel.NavigateToNewSeriesCommand;
                }
            }
            else
            {
                // Only the grid is hidden here; a "see more" link that an earlier load made
                // visible is not reset.
                newestSeriesGrid.IsVisible = false;
            }

            newestOneShotsTitle.IsVisible = newestOneShotsSubtitle.IsVisible = publisher.NewOneShots != null && publisher.NewOneShots.Items.Any();

            if (newestOneShotsTitle.IsVisible)
            {
                newestOneShotsGrid.ItemsSource = publisher.NewOneShots.Items;

                if (publisher.NewOneShots.MorePages)
                {
                    seeMoreNewOneShots.IsVisible = true;
                    seeMoreNewOneShots.Command = ViewModel.NavigateToNewOneShotsCommand;
                }
            }
            else
            {
                newestOneShotsGrid.IsVisible = false;
            }

            nextReleasesTitle.IsVisible = nextReleasesSubtitle.IsVisible = publisher.NextReleases != null && publisher.NextReleases.Items.Any();

            if (nextReleasesTitle.IsVisible)
            {
                nextReleasesGrid.ItemsSource = publisher.NextReleases.Items;

                if (publisher.NextReleases.MorePages)
                {
                    seeMoreNextReleases.IsVisible = true;
                    seeMoreNextReleases.Command = ViewModel.NavigateToNextReleasesCommand;
                }
            }
            else
            {
                nextReleasesGrid.IsVisible = false;
            }

            ongoingSeriesTitle.IsVisible = ongoingSeriesSubitle.IsVisible = publisher.OngoingSeries != null && publisher.OngoingSeries.Items.Any();

            if (ongoingSeriesTitle.IsVisible)
            {
                ongoingSeriesGrid.ItemsSource = publisher.OngoingSeries.Items;

                if (publisher.OngoingSeries.MorePages)
                {
                    seeMoreOngoingSeries.IsVisible = true;
                    seeMoreOngoingSeries.Command = ViewModel.NavigateToOngoingSeriesCommand;
                }
            }
            else
            {
                ongoingSeriesGrid.IsVisible = false;
            }

            bestSeriesTitle.IsVisible = bestSeriesSubtitle.IsVisible = publisher.BestSeries != null && publisher.BestSeries.Items.Any();

            if (bestSeriesTitle.IsVisible)
            {
                // The subtitle ends with the publisher's name.
                bestSeriesSubtitle.Text = $"{Strings.Strings.PublisherBestSeriesSubtitle} {publisher.Name}";
                bestSeriesGrid.ItemsSource = publisher.BestSeries.Items;

                // The separator appears only when the newest series, one-shots or ongoing grid is
                // visible; next releases is not checked.
                if (newestSeriesGrid.IsVisible || newestOneShotsGrid.IsVisible || ongoingSeriesGrid.IsVisible)
                {
                    bestSeriesSeparator.IsVisible = true;
                }
            }
            else
            {
                bestSeriesGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Called when the base page finishes a nav bar movement. When scrolling down, once the bar
        /// has slid fully off (TranslationY equal to minus its height), its background and title
        /// become opaque, so it comes back solid.
        /// </summary>
        protected override void OnNavBarFinished(double scrollY, ScrollDirection direction)
        {
            UpdateBackgroundParallax(scrollY);

            if (direction == ScrollDirection.Downwards)
            {
                if (navBar.TranslationY == -CommonSettings.NavigationBarHeight)
                {
                    if (navBar.BackgroundColor.A != 1)
                    {
                        navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(1);
                        navBar.TitleOpacity = 1;
                    }
                }
            }
            else
            {
                // When scrolling up within 10 units of the top, a bar that is not fully
                // transparent is switched to Lite mode.
                if (scrollY < COLORED_NAV_BAR_THRESHOLD)
                {
                    if (navBar.BackgroundColor.A != 0)
                    {
                        navBar.ModeTo(NavBarMode.Lite);
                    }
                }
            }
        }

        private void ContentScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // The parallax is updated before the header opacities, which depend on the same scroll
            // offset.
            UpdateBackgroundParallax(e.ScrollY);
            UpdateHeaderVisibilities(e.ScrollY);
        }

        private void UpdateBackgroundParallax(double scrollY)
        {
            // Past parallaxSpace nothing changes, so the image keeps its last height and offset.
            if (scrollY < parallaxSpace)
            {
                // Overscroll stretches the image instead of moving it: a scrollY of -30 gives a
                // height of 164 + 30 = 194.
                if (scrollY <= 0)
                {
                    if (imageCover.TranslationY != 0)
                    {
                        imageCover.TranslationY = 0;
                    }

                    imageCover.HeightRequest = headerHeight - scrollY;
                }
                else
                {
                    if (imageCover.HeightRequest != headerHeight)
                    {
                        imageCover.HeightRequest = headerHeight;
                    }

                    // Moves the image at half the scroll speed: a scrollY of 40 gives a
                    // TranslationY of -20.
                    imageCover.TranslationY = -(scrollY / 2);
                }
            }
        }

        private void UpdateHeaderVisibilities(double scrollY)
        {
            if (scrollY < parallaxSpace)
            {
                if (scrollY <= 0)
                {
                    // At or above the top, the name and comic count are restored to full opacity.
                    if (publisher.Opacity != 1)
                    {
                        publisher.Opacity = 1;
                    }

                    if (publisherComics.Opacity != 1)
                    {
                        publisherComics.Opacity = 1;
                    }
                }
                else
                {
                    // The name fades over the first 5 units of scroll: a scrollY of 2 gives (5 -
                    // 2) / 5 = 0.6.
                    publisher.Opacity = (5 - scrollY) / 5;

                    // The comic count starts fading only after the scroll passes the name's height
                    // plus its top margin, and it fades over the header's spacing. For example, a
                    // height of 30, a margin of 10 and a spacing of 8 at a scrollY of 44 give (8 -
                    // 4) / 8 = 0.5.
                    if (scrollY >= publisher.Height + publisher.Margin.Top)
                    {
                        publisherComics.Opacity = (headerInfo.Spacing - (scrollY - (publisher.Height + publisher.Margin.Top))) / headerInfo.Spacing;
                    }
                }
            }

            // The title animates in only after the scroll passes the whole header info, and it is
            // hidden again when the scroll comes back above it.
            if (scrollY <= headerInfo.HeightRequest)
            {
                if (navBar.TitleOpacity != 0)
                {
                    navBar.TitleOpacityTo(OpacityStatus.Transparent);
                }
            }
            else
            {
                if (navBar.TitleOpacity != 1)
                {
                    navBar.TitleOpacityTo(OpacityStatus.Opaque);
                }
            }
        }

        // Grid item: a cover image filling its cell over a grey placeholder.
        DataTemplate CreateCoverItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cover = new Image
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = FindResource<Color>("CoverBackGrey")
                };
                // The image source comes from each item's SafeImage through the
                // ImageStringToUrlConverter resource, called with the parameter "0".
                cover.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                    converter: FindResource<IValueConverter>("ImageStringToUrlConverter"),
                    converterParameter: "0"));
                return cover;
            });
        }

        /// <summary>
        /// Looks the key up in the page's resources first and then in the application's. If neither
        /// has it, default(T) is returned. A value of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        T FindResource<T>(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (T)value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }
    }
}
