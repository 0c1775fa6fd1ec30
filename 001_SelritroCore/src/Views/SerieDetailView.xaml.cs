/*
 * Shows a series detail page with a scrolling header, a parallax background image, a navigation
 * bar that fades in, and child views created on demand that mirror view-model state. The
 * constructor measures the header from the grid's fixed rows and subscribes to the view model.
 * OnAttached then measures the title thresholds, and OnViewModelLoaded adds the detail control the
 * first time it runs. Property changes are routed by name to the matching widgets, and the status
 * menu and options menu are built on first request. Scroll offsets arrive through the base class's
 * OnNavBarFinished callback and, on iOS only, also straight from the scroll view's Scrolled event,
 * and they drive parallax, header fading and nav-bar colour.
 */
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerieDetailView : ContentPageBase<SerieDetailViewModel>
    {
        /// <summary>
        /// Used as the scroll view's top padding and counted in the header height. It is also the
        /// fade distance for the publisher label: opacity is 1 at scrollY 0, 0.5 at 5 and 0 at 10.
        /// </summary>
        private const int CONTENT_PADDING_TOP = 10;
        /// <summary>
        /// Passed to SetFullHideableNavBar and used as an offset in the iOS fade formulas.
        /// UpdateNavBarBackground switches the bar to Lite mode when scrollY is below this value
        /// and the direction is not Downwards.
        /// </summary>
        private const int COLORED_NAV_BAR_THRESHOLD = 5;
        /// <summary>
        /// Set as the left and right margin of the background image, so the image extends 4 units
        /// past each side of its container.
        /// </summary>
        private const int BLUR_EFFECT_FIX = -4;

        /// <summary>
        /// Equals headerHeight plus CommonSettings.NavigationBarHeight, because the image also sits
        /// behind the navigation bar. For example, a header of 160 and a bar of 44 give 204.
        /// </summary>
        private readonly double backgroundHeight;
        private readonly double headerHeight;

        /// <summary>
        /// The two thresholds stay at 0 until OnAttached calls CalculateThresholds. Before that,
        /// any positive scroll counts as past the title threshold.
        /// </summary>
        private double publisherLowerThreshold = 0;
        private double titleLowerThreshold = 0;

        /// <summary>
        /// The three child views below are created on first need and kept afterwards, so later
        /// calls only update them.
        /// </summary>
        private FloatingMenuView menu;
        private SeriesStateChangeView seriesStatusMenu;
        private SerieDetailControlView seriesDetailControl;

        public SerieDetailView(IViewModel vm) : base(vm)
        {
            // Must run first: every named element used below (contentScroll, contents, navBar and
            // the rest) is created here.
            InitializeComponent();

            // Set up the UI
            contentScroll.Padding = new Thickness(0, CONTENT_PADDING_TOP, 0, 0);
            // Header height is the padding plus every row whose height is not exactly one star.
            // For example, padding 10 and fixed rows 40, 60 and 50 beside a star row give 160.
            headerHeight = CONTENT_PADDING_TOP;
            foreach (var rowDef in contents.RowDefinitions)
            {
                if(!rowDef.Height.Equals(GridLength.Star))
                {
                    headerHeight += rowDef.Height.Value;
                }
            }
            backgroundHeight = headerHeight + CommonSettings.NavigationBarHeight;
            backgroundImage.HeightRequest = backgroundHeight;
            backgroundImage.Margin = new Thickness(BLUR_EFFECT_FIX, 0);
            // The bar starts in the theme's BackgroundNegative colour at zero alpha, with its
            // title hidden. Scrolling later makes both visible.
            navBar.BackgroundColor = ((Color)Application.Current.Resources["BackgroundNegative"]).SetOpacity(0);
            navBar.TitleOpacity = 0;
            // The ad zone is shown and enabled only for users who are not unlimited.
            adZone.IsVisible = adZone.ShowAd = !CommonSettings.CurrentUserLogged.IsUnlimited;

            SetFullHideableNavBar(navBar, contentScroll, COLORED_NAV_BAR_THRESHOLD, null);

            // Scroll content events only needed on iOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS gets per-scroll updates here. The other platforms rely on
                // OnNavBarFinished alone.
                contentScroll.Scrolled += ContentScroll_Scrolled;
            }

            // Every view-model property change is routed through ViewModel_PropertyChanged for the
            // life of the page.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        ~SerieDetailView()
        {
            // Removes both handlers. On platforms where Scrolled was never subscribed, removing
            // the handler does nothing.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            contentScroll.Scrolled -= ContentScroll_Scrolled;
        }

        protected override void OnAttached()
        {
            // Measured after construction because the thresholds read the rendered Height and
            // Margin of the publisher and title labels.
            CalculateThresholds();
        }

        /// <summary>
        /// Maps a view-model property name to a UI update; names that are not listed are ignored.
        /// Calls into seriesDetailControl are null-guarded because that control exists only after
        /// the first OnViewModelLoaded.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("Wanted"):
                    VisualStateManager.GoToState(wantItButton, ViewModel.Wanted ? "WantItOn" : "WantItOff");
                    break;
                case ("OwnedIssues"):
                    // The want-it button shows only while no issues are owned. The status widget
                    // shows only when some are owned and the series is not completed, so both are
                    // hidden once it is owned and completed.
                    wantItButton.IsVisible = ViewModel.OwnedIssues == 0;
                    userSeriesStatus.IsVisible = ViewModel.OwnedIssues > 0 && !ViewModel.IsCompleted;
                    seriesDetailControl?.OnOwnedIssuesChanged();
                    break;
                case ("ReadIssues"):
                    seriesDetailControl?.OnReadIssuesChanged();
                    break;
                case ("UnreadIssues"):
                    seriesDetailControl?.OnUnreadIssuesChanged();
                    break;
                case ("TotalIssues"):
                    if(seriesDetailControl != null)
                        seriesDetailControl.MissingIssues = (ViewModel.TotalIssues - ViewModel.OwnedIssues).ToString();
                    break;
                case ("ShowDialogMenu"):
                    // The same property both opens and closes the menu; BuildDialogMenu reads
                    // ShowDialogMenu to decide.
                    BuildDialogMenu();
                    break;
                case ("UserSeriesStatus"):
                    VisualStateManager.GoToState(userSeriesStatus, ViewModel.UserSeriesStatus.ToString());
                    seriesDetailControl?.OnUserSeriesStatusChanged(ViewModel.UserSeriesStatus);
                    break;
                case ("ShowSerieStatusMenu"):
                    BuildSeriesStatusMenu();
                    break;
                case("MySerie"):
                    seriesDetailControl?.OnCollectFromChanged();
                    break;
                case ("Comics"):
                    seriesDetailControl?.OnComicsChanged();
                    break;
                case ("OwnedPercentage"):
                    if(seriesDetailControl != null)
                        seriesDetailControl.OwnedPercentage = ViewModel.OwnedPercentage;
                    break;
                case ("OwnedReadPercentage"):
                    if (seriesDetailControl != null)
                        seriesDetailControl.OwnedReadPercentage = ViewModel.OwnedReadPercentage;
                    break;
            }
        }

        /// <summary>
        /// Runs on every load, including refreshes. The title is updated each time, but the status
        /// indicator, detail control and button states are set up only on the first load.
        /// </summary>
        protected override void OnViewModelLoaded(bool isRefresh)
        {
            navBar.Title = ViewModel.SerieHeader.Title;

            if (seriesDetailControl == null)
            {
                // Serie State (Closed or Ongoing)
                if (ViewModel.Serie != null)
                {
                    // The text and the colour resource are both chosen by Serie.Closed. Without a
                    // Serie, the indicator stays hidden.
                    serieStatus.Text = ViewModel.Serie.Closed ? Strings.Strings.SeriesClosed : Strings.Strings.SeriesOngoing;
                    serieStatusBox.BackgroundColor = (Color)Application.Current.Resources[ViewModel.Serie.Closed ? "SerieClosed" : "SerieOngoing"];
                    serieStatusIndicator.IsVisible = true;
                }
                else
                {
                    serieStatusIndicator.IsVisible = false;
                }

                // Series control
                seriesDetailControl = new SerieDetailControlView(BindingContext);
                Grid.SetRow(seriesDetailControl, 3);
                contents.Children.Add(seriesDetailControl);

                // Set content state
                wantItButton.IsVisible = ViewModel.OwnedIssues == 0;
                VisualStateManager.GoToState(userSeriesStatus, ViewModel.UserSeriesStatus.ToString());
                userSeriesStatus.IsVisible = ViewModel.OwnedIssues > 0 && !ViewModel.IsCompleted;
            }
        }

        protected override void OnNavBarFinished(double scrollY, CommonEnums.ScrollDirection direction)
        {
            // Parallax, header fading and then nav-bar colour are applied for the same scroll
            // offset.
            UpdateBackgroundParallax(scrollY);
            UpdateHeaderVisibilities(scrollY, direction);
            UpdateNavBarBackground(scrollY, direction);
        }

        private void ContentScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            UpdateBackgroundParallax(e.ScrollY);
            // Scrolled carries no direction, so Upwards is passed, and nav-bar colour is left to
            // OnNavBarFinished.
            UpdateHeaderVisibilities(e.ScrollY, CommonEnums.ScrollDirection.Upwards);
        }

        private void CalculateThresholds()
        {
            // Publisher threshold is nav bar plus padding plus the publisher label's height and
            // vertical margins. For example, 44 + 10 + 20 + 4 = 78; adding a title of 30 with 6 of
            // margin gives a title threshold of 114.
            publisherLowerThreshold = CommonSettings.NavigationBarHeight + CONTENT_PADDING_TOP + publisher.Height + publisher.Margin.VerticalThickness;
            titleLowerThreshold = publisherLowerThreshold + seriesTitle.Height + seriesTitle.Margin.VerticalThickness;
        }

        /// <summary>
        /// With headerHeight 160 and backgroundHeight 204: a scrollY of -20 (pulled past the top)
        /// stretches the image to 224 and restores the header. A scrollY of 60 shifts it up 30
        /// (half speed). Any scrollY above 160 pins it at -80.
        /// </summary>
        private void UpdateBackgroundParallax(double scrollY)
        {
            // Configure background / header parallax
            if (scrollY <= headerHeight)
            {
                if (scrollY < 0) // Scrolled down
                {
                    backgroundImage.HeightRequest = backgroundHeight + -scrollY;
                    backgroundImage.TranslationY = 0;
                    ResetHeaderInfoVisibility();
                }
                else
                {
                    backgroundImage.HeightRequest = backgroundHeight;
                    backgroundImage.TranslationY = -(scrollY / 2);
                }
            }
            else
            {
                backgroundImage.TranslationY = -(headerHeight / 2);
            }
        }

        /// <summary>
        /// Does anything only on iOS; the direction argument is not read.
        /// </summary>
        private void UpdateHeaderVisibilities(double scrollY, CommonEnums.ScrollDirection scrollDirection)
        {
            // Configure header visibility
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Values go above 1 for negative scroll and below 0 past the padding distance.
                // ResetHeaderInfoVisibility restores 1 on overscroll and at zero.
                publisher.Opacity = (CONTENT_PADDING_TOP - scrollY) / CONTENT_PADDING_TOP;
                if (scrollY > CONTENT_PADDING_TOP)
                {
                    // The title starts fading once scroll passes the publisher's height plus top
                    // margin plus 5, and fades over 10 units. With a publisher of 20 and margin 0,
                    // the start is 25, so scrollY 30 gives 0.5.
                    seriesTitle.Opacity = (CONTENT_PADDING_TOP - (scrollY - (publisher.Height + publisher.Margin.Top + COLORED_NAV_BAR_THRESHOLD))) / CONTENT_PADDING_TOP;
                    // Publishing format fades over the combined title and format heights, from the
                    // same starting offset as the title.
                    publishingFormat.Opacity = (seriesTitle.Height + publishingFormat.Height - (scrollY - (publisher.Height + publisher.Margin.Top + COLORED_NAV_BAR_THRESHOLD))) / 
                        (seriesTitle.Height + publishingFormat.Height);
                }

                if (wantItButton.IsVisible)
                {
                    // Fades over 8 units of scroll. With headerHeight 160 and a 30-unit button,
                    // the formula's start is 125, so scrollY 129 gives (8 - 4) / 8 = 0.5.
                    if(scrollY > (headerHeight - (userSeriesStatus.Height + COLORED_NAV_BAR_THRESHOLD)))
                    {
                        wantItButton.Opacity = (8 - (scrollY - (headerHeight - (wantItButton.Height + COLORED_NAV_BAR_THRESHOLD)))) / 8;
                    }
                }
                else if(userSeriesStatus.IsVisible)
                {
                    if (scrollY > (headerHeight - (userSeriesStatus.Height + COLORED_NAV_BAR_THRESHOLD)))
                    {
                        userSeriesStatus.Opacity = (8 - (scrollY - (headerHeight - (userSeriesStatus.Height + COLORED_NAV_BAR_THRESHOLD)))) / 8;
                    }
                }

                // The indicator slides left by its own width in 100 ms once scroll nears the
                // header's bottom, and slides back below that. The TranslationX checks keep each
                // scroll event from restarting the animation.
                if (scrollY > (headerHeight - serieStatusIndicator.Height - serieStatusIndicator.Margin.Bottom))
                {
                    if (serieStatusIndicator.TranslationX == 0)
                        serieStatusIndicator.TranslateTo(-serieStatusIndicator.Width, 0, 100);
                }
                else
                {
                    if (serieStatusIndicator.TranslationX != 0)
                        serieStatusIndicator.TranslateTo(0, 0, 100);
                }

                // The nav-bar title is animated to transparent up to titleLowerThreshold and to
                // opaque beyond it. The check avoids starting the same animation again.
                if (scrollY <= titleLowerThreshold)
                {
                    if (navBar.TitleOpacity != (int)CommonEnums.OpacityStatus.Transparent)
                        navBar.TitleOpacityTo(CommonEnums.OpacityStatus.Transparent);
                }
                else
                {
                    if (navBar.TitleOpacity != (int)CommonEnums.OpacityStatus.Opaque)
                        navBar.TitleOpacityTo(CommonEnums.OpacityStatus.Opaque);
                }

                if(scrollY == 0)
                {
                    // Restores the header exactly at the top, which undoes any leftover partial
                    // fades.
                    ResetHeaderInfoVisibility();
                }
            }
        }

        private void UpdateNavBarBackground(double scrollY, CommonEnums.ScrollDirection direction)
        {
            // When scrolling downwards and the bar sits fully shifted up by its own height, its
            // background alpha and title opacity are set opaque.
            if (direction == CommonEnums.ScrollDirection.Downwards)
            {
                if (navBar.TranslationY == -CommonSettings.NavigationBarHeight)
                {
                    if (navBar.BackgroundColor.A != (int)CommonEnums.OpacityStatus.Opaque)
                    {
                        navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity((int)CommonEnums.OpacityStatus.Opaque);
                        navBar.TitleOpacity = (int)CommonEnums.OpacityStatus.Opaque;
                    }
                }
            }
            else if (scrollY < COLORED_NAV_BAR_THRESHOLD)
            {
                // Otherwise, near the top (scrollY below 5), the bar switches to Lite mode unless
                // its background alpha already equals Transparent.
                if (navBar.BackgroundColor.A != (int)CommonEnums.OpacityStatus.Transparent)
                {
                    navBar.ModeTo(CommonEnums.NavBarMode.Lite);
                }
            }
        }

        /// <summary>
        /// Puts every header element back to its unscrolled look. Each value is checked first, so
        /// unchanged properties are not set again on every scroll event.
        /// </summary>
        private void ResetHeaderInfoVisibility()
        {
            if (publisher.Opacity != (int)CommonEnums.OpacityStatus.Opaque)
                publisher.Opacity = (int)CommonEnums.OpacityStatus.Opaque;

            if (seriesTitle.Opacity != (int)CommonEnums.OpacityStatus.Opaque)
                seriesTitle.Opacity = (int)CommonEnums.OpacityStatus.Opaque;

            if (publishingFormat.Opacity != (int)CommonEnums.OpacityStatus.Opaque)
                publishingFormat.Opacity = (int)CommonEnums.OpacityStatus.Opaque;

            if (wantItButton.IsVisible && wantItButton.Opacity != (int)CommonEnums.OpacityStatus.Opaque)
                wantItButton.Opacity = (int)CommonEnums.OpacityStatus.Opaque;

            if (userSeriesStatus.IsVisible && userSeriesStatus.Opacity != (int)CommonEnums.OpacityStatus.Opaque)
                userSeriesStatus.Opacity = (int)CommonEnums.OpacityStatus.Opaque;

            if (serieStatusIndicator.TranslationX != 0)
                serieStatusIndicator.TranslateTo(0, 0, 100);

            // The nav-bar title is cleared only on iOS, matching the platform where
            // UpdateHeaderVisibilities fades it in.
            if (Device.RuntimePlatform == Device.iOS && navBar.TitleOpacity != (int)CommonEnums.OpacityStatus.Transparent)
            {
                navBar.TitleOpacity = (int)CommonEnums.OpacityStatus.Transparent;
            }
        }

        /// <summary>
        /// Built once, with the pause button hidden, and added over rows 0–1 of contentGrid. Every
        /// call, including the first, then copies ShowSerieStatusMenu into ShowView to open or
        /// close it.
        /// </summary>
        private void BuildSeriesStatusMenu()
        {
            if(seriesStatusMenu == null)
            {
                // Build new menu
                seriesStatusMenu = new SeriesStateChangeView
                {
                    ShowPauseButton = false,
                    PlayIcon = "series_state_collecting_xxl.png",
                    PlayTitle = Strings.Strings.Collect,
                    PlayDescription = Strings.Strings.CollectDescription,
                    PlayCommand = ViewModel.CollectSerieCommand,
                    StopIcon = "series_state_no_complete_xxl.png",
                    StopTitle = Strings.Strings.StopCollecting,
                    StopDescription = Strings.Strings.StopCollectingDescription,
                    StopCommand = ViewModel.StopCollectingSerieCommand,
                    CloseCommand = ViewModel.CloseSerieStatusMenuCommand
                };

                Grid.SetRow(seriesStatusMenu, 0);
                Grid.SetRowSpan(seriesStatusMenu, 2);
                contentGrid.Children.Add(seriesStatusMenu);
            }

            seriesStatusMenu.ShowView = ViewModel.ShowSerieStatusMenu;
        }

        /// <summary>
        /// Options are built once, in display order, and the three unlimited-only options depend on
        /// IsUnlimited at that first build. Visibility is recomputed on every call, so the menu
        /// reflects current view-model state each time it opens.
        /// </summary>
        private void BuildDialogMenu()
        {
            if (menu == null)
            {
                var menuOptions = new List<MenuOption>();
                MenuOption opt;

                // Unlimited account options
                if (ViewModel.CurrentUserLogged.IsUnlimited)
                {
                    // Add to reading list
                    opt = new MenuOption
                    {
                        Name = "AddToReadingList",
                        Caption = Strings.Strings.AddToReadingList,
                        Icon = "mopt_add_to_read.png"
                    };
                    menuOptions.Add(opt);

                    // Remove from reading list
                    opt = new MenuOption
                    {
                        Name = "RemoveFromReadingList",
                        Caption = Strings.Strings.RemoveFromReadingList,
                        Icon = "mopt_add_to_read.png"
                    };
                    menuOptions.Add(opt);

                    // Mark all read
                    opt = new MenuOption
                    {
                        Name = "MarkAllRead",
                        Caption = Strings.Strings.MarkAllRead,
                        Icon = "mopt_read_all.png"
                    };
                    menuOptions.Add(opt);
                }

                // Make private
                opt = new MenuOption
                {
                    Name = "MakePrivate",
                    Caption = Strings.Strings.MakeSeriePrivate,
                    Icon = "mopt_lock_on.png"
                };
                menuOptions.Add(opt);

                // Make public
                opt = new MenuOption
                {
                    Name = "MakePublic",
                    Caption = Strings.Strings.MakeSeriePublic,
                    Icon = "mopt_lock_off.png"
                };
                menuOptions.Add(opt);

                // Collect from
                opt = new MenuOption
                {
                    Name = "CollectFrom",
                    Caption = Strings.Strings.CollectFrom,
                    Icon = "mopt_collect_from.png"
                };
                menuOptions.Add(opt);

                // Unlimited account options
                if (ViewModel.CurrentUserLogged.IsUnlimited)
                {
                    // Collect remaining
                    opt = new MenuOption
                    {
                        Name = "AddRemainingComics",
                        Caption = Strings.Strings.AddAllComics,
                        Icon = "mopt_add.png"
                    };
                    menuOptions.Add(opt);
                }

                // Remove from library
                opt = new MenuOption
                {
                    Name = "RemoveFromLibrary",
                    Caption = Strings.Strings.RemoveFromLibrary,
                    Icon = "mopt_delete.png"
                };
                menuOptions.Add(opt);

                // Share
                opt = new MenuOption
                {
                    Name = "Share",
                    Caption = Strings.Strings.Share,
                    Icon = "mopt_share.png"
                };
                menuOptions.Add(opt);

                // Selecting an option runs ViewModel.OptionSelectedCommand. The Name strings are
                // the keys that UpdateMenuVisibilities matches.
                menu = new FloatingMenuView
                {
                    Items = menuOptions,
                    SelectedOptionCommand = ViewModel.OptionSelectedCommand
                };

                UpdateMenuVisibilities();

                Grid.SetRow(menu, 0);
                Grid.SetRowSpan(menu, 2);
                contentGrid.Children.Add(menu);
            }
            else
            {
                UpdateMenuVisibilities();
            }

            // The same call opens or closes the menu, according to ShowDialogMenu.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }

        /// <summary>
        /// Needs menu to be non-null, so it is only called after the menu is assigned. Share has no
        /// case, so its visibility is never changed here.
        /// </summary>
        private void UpdateMenuVisibilities()
        {
            foreach (var opt in menu.Items)
            {
                switch (opt.Name)
                {
                    case ("AddToReadingList"):
                        opt.IsVisible = (!ViewModel.InReadingList && ViewModel.OwnedIssues > 0 && ViewModel.UnreadIssues > 0);
                        break;
                    case ("RemoveFromReadingList"):
                        opt.IsVisible = ViewModel.InReadingList;
                        break;
                    case ("MarkAllRead"):
                        // Shown while any issue is unread, for example 8 read of 10; hidden when
                        // Serie is null.
                        opt.IsVisible = ViewModel.Serie != null && ViewModel.ReadIssues < ViewModel.Serie.IssuesCount;
                        break;
                    case ("MakePrivate"):
                        opt.IsVisible = ViewModel.MySerie != null && !ViewModel.MySerie.Hidden;
                        break;
                    case ("MakePublic"):
                        opt.IsVisible = ViewModel.MySerie != null && ViewModel.MySerie.Hidden;
                        break;
                    case ("CollectFrom"):
                        opt.IsVisible = ViewModel.MySerie != null;
                        break;
                    case ("AddRemainingComics"):
                        // Shown only when some issues are owned and the series is neither up to
                        // date nor completed.
                        opt.IsVisible = (ViewModel.OwnedIssues > 0 && (!ViewModel.IsUpToDate && !ViewModel.IsCompleted));
                        break;
                    case ("RemoveFromLibrary"):
                        opt.IsVisible = ViewModel.OwnedIssues > 0;
                        break;
                }
            }
        }
    }
}
