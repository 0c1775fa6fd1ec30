/*
 * Code-behind for a comic detail page that fills the header from the view model once it has loaded
 * and drives a scroll-linked header. The background image moves with a parallax effect, the cover
 * shrinks and fades, the title and buttons fade, and the navigation bar turns opaque or goes back
 * to its lite mode. Scroll input comes from the base class through OnNavBarFinished and, on iOS,
 * also from the scroll view's Scrolled event. The view model's property changes are sent to the
 * Have it and Want it buttons, the floating menu and the child ComicDetailControlView. The menu
 * and the child control are each built once, and later changes only update them.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.ViewModel;

using Selritro.Core.Common.CommonEnums;
using static Selritro.Core.Common.CommonFunctions.CommonFunctions;
using static Selritro.Core.Common.CommonSettings;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComicDetailView : ContentPageBase<ComicDetailViewModel>
    {
        // Constants
        private const int COVER_HEIGHT = 152;
        /// <summary>
        /// Also sets how far left the owners stack moves once the cover is hidden: -COVER_WIDTH-16
        /// gives -116.
        /// </summary>
        private const int COVER_WIDTH = 100;
        private const int CONTENT_PADDING_TOP = 10;
        /// <summary>
        /// Added to CONTENT_PADDING_TOP, it gives the 20-pixel scroll range over which the issue
        /// number and the Have it button fade out.
        /// </summary>
        private const int COLORED_NAV_BAR_THRESHOLD = 10;
        /// <summary>
        /// Used as the horizontal value of Thickness(horizontal, vertical), so the background image
        /// reaches 4 pixels past both the left and right edges.
        /// </summary>
        private const int BLUR_EFFECT_FIX = -4;

        /// <summary>
        /// Navigation bar height plus headerHeight. It is the resting height that
        /// UpdateBackgroundParallax returns the image to.
        /// </summary>
        private readonly double backgroundHeight;
        /// <summary>
        /// Scroll distance over which the header stays on screen. It limits the parallax and is
        /// passed to the base class as the hide threshold for the navigation bar.
        /// </summary>
        private readonly double headerHeight;

        /// <summary>
        /// Built lazily by BuildDialogMenu the first time ShowDialogMenu changes, then reused.
        /// </summary>
        private FloatingMenuView menu;
        /// <summary>
        /// Stays null until OnViewModelLoaded first fills the page, so it also marks whether that
        /// one-time setup has already run.
        /// </summary>
        private ComicDetailControlView comicDetailControl;

		public ComicDetailView(Selritro.Core.ViewModel.Base.IViewModel vm) : base(vm)
        {
			// Must run first, because every named element used below is created by the XAML.
			InitializeComponent();
            // The content is padded by 10
            contentScroll.Padding = new Thickness(0, CONTENT_PADDING_TOP, 0, 0);
            // The header is a container wich contain 2 cells, so we can reserve some space by adding the row height to the inital 10
            headerHeight = CONTENT_PADDING_TOP+mainContent.RowDefinitions[0].Height.Value+mainContent.RowDefinitions[1].Height.Value;
            // In order to achieve the parallax effect we need to resize the background image :(
            backgroundHeight = CommonSettings.NavigationBarHeight+headerHeight;
            // Example: with row heights 50 and 40, headerHeight is 10+50+40=100, and the image is
            // the navigation bar height plus 100 tall.
            backgroundImage.HeightRequest = backgroundHeight;
            // We need a small margin fix
            backgroundImage.Margin = new Thickness(BLUR_EFFECT_FIX, 0);

            // The bar starts fully transparent over the header. UpdateNavBarBackground and the
            // base class later raise its opacity.
            navBar.BackgroundColor = ((Color)Application.Current.Resources["BackgroundNegative"]).SetOpacity(0); 
            // Ad
            InitializeAd(contentGrid);
            // On narrow screens the issue number gets a smaller font and the Have it button loses
            // its image.
            if (CommonSettings.Screenwidth < 360)
            {
                issueNumber.FontSize = 26;
                haveItButton.ImageSource = null;
                // Clearing ImageSource alone would not last, because each visual state would put
                // the image back when the button changes state, so those setters are removed too.
                foreach(VisualStateGroup visualGroup in VisualStateManager.GetVisualStateGroups(haveItButton))
                {
                    foreach(VisualState visualState in visualGroup.States)
                    {
                        // Only the last matching Image or ImageSource setter in each state is kept
                        // here. Removal happens after the inner loop so the Setters collection is
                        // not changed while it is being enumerated.
                        Setter setter = null;
                        foreach(Setter aux in visualState.Setters)
                        {
                            if (aux.Property.PropertyName == "Image" || aux.Property.PropertyName == "ImageSource")
                            {
                                setter = aux;
                            }
                        }
                        if (setter != null)
                        {
                            visualState.Setters.Remove(setter);
                        }
                    }
                }
            }

            // Hands the bar, the scroll view and the header height to the base class, which
            // reports scroll progress through OnNavBarFinished.
            SetFullHideableNavBar(navBar, contentScroll, headerHeight, null);

            // On Android the parallax effect is manually handled
            if (Device.RuntimePlatform == Device.iOS)
            {
                // This extra handler updates only the parallax and the header fades. It always
                // passes Upwards, so the Android-only reset branch in UpdateHeaderVisibilities
                // never runs from here.
                contentScroll.Scrolled += ContentScroll_Scrolled;	
            }

            // Eventhandlers
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

        /// <summary>
        /// Detaches the view-model and scroll handlers that the constructor attached.
        /// </summary>
        ~ComicDetailView()
        {
            // Eventhandlers
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged; 
            // Scroll
            contentScroll.Scrolled -= ContentScroll_Scrolled;
        }

        /// <summary>
        /// The title is refreshed on every load. Everything else runs only the first time, because
        /// comicDetailControl is set at the end of that first pass.
        /// </summary>
        protected override void OnViewModelLoaded(bool isRefresh)
        {
            navBar.Title = ViewModel.Title;

            // All information is already loaded
            if (comicDetailControl == null)
            {
                comicTitle.Text = ViewModel.Comic.Title;
                if (ViewModel.Comic.RateStatistics != null)
                {
                    globalRate.Rating = ViewModel.Comic.RateStatistics.RateAvg;
                    // A count of exactly 1 gives "1 review" with the singular string. Any other
                    // count, including 0, is formatted by GetFormattedNumber and paired with the
                    // plural string.
                    globalRateVotes.Text = ViewModel.Comic.RateStatistics.RateCount == 1 ? string.Format("{0} {1}", ViewModel.Comic.RateStatistics.RateCount, AppStrings.Review.ToLower()) : string.Format("{0} {1}", GetFormattedNumber(ViewModel.Comic.RateStatistics.RateCount), AppStrings.Reviews.ToLower());
                }
                else // Try to load the serie
                {
                    // Used when the issue has no statistics of its own, so the series' rating is
                    // shown in their place.
                    globalRate.Rating = ViewModel.Comic.SerieRateStatistics.RateAvg;
                    globalRateVotes.Text = ViewModel.Comic.SerieRateStatistics.RateCount == 1 ? string.Format("{0} {1}", ViewModel.Comic.SerieRateStatistics.RateCount, AppStrings.Review.ToLower()) : string.Format("{0} {1}", GetFormattedNumber(ViewModel.Comic.SerieRateStatistics.RateCount), AppStrings.Reviews.ToLower());
                }
                if (ViewModel.Comic.IsPublished)
                {
                    // The owner count is shown only for published issues. The stack starts hidden,
                    // and the header animations check IsVisible before moving it.
                    owners.Text = GetFormattedNumber(ViewModel.Comic.IssueOwners.Count, true);
                    ownersStack.IsVisible = true;
                }

                // Actions
                if (globalRate.Rating > 0) 
                {
                    // Tapping the stars or the vote text opens all reviews, but only when there is
                    // a positive rating to show.
                    globalRate.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = ViewModel.NavigateToAllReviewsCommand
                    });
                    globalRateVotes.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = ViewModel.NavigateToAllReviewsCommand
                    });
                }

                // New option for AddToReading List
                if (ViewModel.Comic.IsOneShot && ViewModel.CurrentUserLogged.IsUnlimited)
                {
                    // For one-shots seen by an unlimited user, an icon in row 2, column 2 of the
                    // header grid shows whether the issue is on the reading list.
                    Image image = new Image
                    {
                        Source = "reading_list.png",
                        WidthRequest = 18,
                        HeightRequest = 18,
                        HorizontalOptions = LayoutOptions.End,
                        Margin = new Thickness(0, 14, 16, 14)
                    };  
                    // Bound to InReadingList on the page's BindingContext, so the icon appears and
                    // disappears without any code here.
                    image.SetBinding(IsVisibleProperty, new Binding("InReadingList", source: BindingContext));
                    Grid.SetRow(image, 2);
                    Grid.SetColumn(image, 2);
                                           mainContent.Children.Add(image); 
                }

                // Text of "unreleased" or "release_date"
                if (!ViewModel.Comic.IsPublished)
                {
                    // Unpublished issues show the coming-soon icon, the coming-soon text and the
                    // highlight colour, in bold, with Android getting a medium font family instead
                    // of FontAttributes.
                    pubDateIcon.Source = "coming_soon.png";
                    pubDate.Text = ViewModel.Comic.ComingSoonInfo;
                    pubDate.TextColor = (Color)Application.Current.Resources["ComingSoon"];
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        pubDate.FontFamily = "sans-serif-medium";
                    }
                    else
                    {
                        pubDate.FontAttributes = FontAttributes.Bold;
                    }
                    pubDateIcon.IsVisible = pubDate.IsVisible = true;
                }
                else if (ViewModel.Comic.PubDate.HasValue)
                {
                    // Published issues show the release date only when one exists; otherwise the
                    // date row stays hidden.
                    pubDateIcon.Source = "release_date.png";
                    // For ex "13 de setiembre de 2014"
                    pubDate.Text = DateHelper.FriendlyReleaseDate(ViewModel.Comic.PubDate.Value).FirstLetterToUpperCase();
                    pubDate.TextColor = (Color)Application.Current.Resources["TextLightGray"];
                    pubDateIcon.IsVisible = pubDate.IsVisible = true;
                }

                // The child control shares the page's BindingContext and fills the last grid row
                // across all three columns.
                comicDetailControl = new ComicDetailControlView(BindingContext);

                Grid.SetRow(comicDetailControl, mainContent.RowDefinitions.Count-1);
                Grid.SetColumn(comicDetailControl, 0);
                Grid.SetColumnSpan(comicDetailControl, 3);
                mainContent.Children.Add(comicDetailControl);   

                // Buttons
                haveItButton.IsVisible = true;
                // Want it is offered only while the comic is not owned. UpdateOwnedState keeps
                // this in step afterwards.
                wantItButton.IsVisible = !ViewModel.Owned;
                // Requests the owners list. When Owners changes, ViewModel_PropertyChanged passes
                // it to the child control.
                ViewModel.GetOwnersList();

            }
        }

        /// <summary>
        /// Order: the parallax first, then the header fades, and then the bar colour, which the
        /// Android branch of UpdateHeaderVisibilities reads for its alpha.
        /// </summary>
        protected override void OnNavBarFinished(double scrollY, ScrollDirection direction)
        {
            UpdateBackgroundParallax(scrollY);
            UpdateHeaderVisibilities(scrollY, direction);
            UpdateNavBarBackground(scrollY, direction);
        }

        // We need to handle the scroll manually

        void ContentScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            UpdateBackgroundParallax(e.ScrollY);
            UpdateHeaderVisibilities(e.ScrollY, ScrollDirection.Upwards);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each property is sent to the one part of the page it affects. Updates for the child
            // control are skipped until OnViewModelLoaded has created it.
            if (e.PropertyName == nameof(ComicDetailViewModel.Owned))
            {
                UpdateOwnedState();
            }
            else if (e.PropertyName == nameof(ComicDetailViewModel.Wanted))
            {
                VisualStateManager.GoToState(wantItButton, ViewModel.Wanted ? "WantItOn" : "WantItOff");
            }
            else if (e.PropertyName == nameof(ComicDetailViewModel.ShowDialogMenu))
            {
                BuildDialogMenu();
            }
            else if (e.PropertyName == nameof(ComicDetailViewModel.MyComic))
            {
                if (comicDetailControl != null)
                {
                    comicDetailControl.UpdateMyComicSection();
                }
            }
            else if (e.PropertyName == nameof(ComicDetailViewModel.Readed) || e.PropertyName == nameof(ComicDetailViewModel.ReadedAt))
            {
                if (comicDetailControl != null)
                {
                    comicDetailControl.UpdateReadedState();
                }
            }
            else if (e.PropertyName == nameof(ComicDetailViewModel.Owners))
            {
                if (comicDetailControl != null)
                {
                    comicDetailControl.OwnersItemSource = ViewModel.Owners;
                }
            }
        }

        // Handlers

        // Parallax effect whe scrolling the header image
        void UpdateBackgroundParallax(double scrollY)
        {
            // While the header is visible, the image moves up at half the scroll speed. Example:
            // scrollY 40 gives TranslationY -20. Past the header it stays at -headerHeight/2.
            if (scrollY <= headerHeight)
            {
                if (scrollY < 0) // May occour on toooool the pull action
                {
                    // Negative scrollY comes from over-pulling at the top. The image is stretched
                    // by that amount instead of moved, for example -30 adds 30 to its height.
                    backgroundImage.HeightRequest = backgroundHeight+(-scrollY);
                    backgroundImage.TranslationY = 0;
                }
                else
                {
                    backgroundImage.HeightRequest = backgroundHeight;
                    backgroundImage.TranslationY = -(scrollY/2);
                }
            }
            else
            {
                backgroundImage.TranslationY = - (headerHeight/2);    
            }
        }

        // Animate header objects when titlebar background opacity changes. This differs from Android to iOS
        void UpdateHeaderVisibilities(double scrollY, ScrollDirection direction)
        {
            // On Android, when scrolling up while the bar is fully opaque, every header animation
            // is reset to its resting state and nothing else is done.
            if (Device.RuntimePlatform == Device.Android && direction == ScrollDirection.Upwards)
            {
                // When we are on the bottom of the page we have to reset all the animations
                if (navBar.BackgroundColor.A == 1)
                {
                    cover.Opacity = issueNumber.Opacity = haveItButton.Opacity = comicTitle.Opacity = issueNumber.Opacity = cover.Scale = 1;
                    if (ownersStack.IsVisible)
                    {
                        ownersStack.TranslationX = 0;  
                    }
                    return;  
                }
            }

            // iOS always animates. Android animates only while the bar is still fully transparent.
            if (Device.RuntimePlatform == Device.iOS || navBar.BackgroundColor.A == 0)
            {
                if (scrollY >= CONTENT_PADDING_TOP)
                {
                    // At 86 the scale formula gives (152-76)/152 = 0.5, so the cover is faded out
                    // here instead of being shrunk further.
                    if (scrollY >= 86)
                    {
                        if (cover.Opacity > 0)
                        {
                            // The Opacity > 0 check makes this fade start once, not on every
                            // scroll event.
                            cover.FadeTo(0, 50);
                            // Fix iOS TitleVisibility Flick
                            if (Device.RuntimePlatform == Device.iOS && navBar.TitleOpacity != 1)
                            {
                                navBar.TitleOpacityTo(OpacityStatus.Opaque);
                            }
                            if (ownersStack.IsVisible)
                            {
                                // With the cover gone, the owners stack slides 116 pixels left
                                // into the space the cover used.
                                ownersStack.TranslationX = -COVER_WIDTH-16;   
                            }
                        }
                    }
                    else
                    {
                        if (cover.Opacity == 0)
                        {
                            // Scrolling back above 86 brings the cover back and returns the owners
                            // stack to -50, before the width correction below adjusts it.
                            cover.FadeTo(1, 50);
                            // Fix iOS TitleVisibility Flick
                            if (Device.RuntimePlatform == Device.iOS && navBar.TitleOpacity != 0)
                            {
                                navBar.TitleOpacityTo(OpacityStatus.Transparent);
                            }
                            if (ownersStack.IsVisible)
                            {
                                ownersStack.TranslationX = -50;   
                            }
                        }
                        double currentWidth = cover.Width*cover.Scale;
                        // Shrinks the cover by one pixel of height per pixel scrolled. Example:
                        // scrollY 48 gives (152-38)/152 = 0.75.
                        cover.Scale = (COVER_HEIGHT-(scrollY-CONTENT_PADDING_TOP))/COVER_HEIGHT;

                        // In order to avoid "jumps" we must lower the TranslationX with the new width/height difference
                        var newWidth = cover.Width*cover.Scale;
                        if (ownersStack.IsVisible)
                        {
                            // Moves the owners stack left by however much the cover just narrowed.
                            // Example: a width of 100 going from scale 1 to 0.75 moves it 25 to
                            // the left.
                            ownersStack.TranslationX -= (currentWidth-newWidth);
                        }
                    }

                    // always fade the title
                    comicTitle.Opacity = (68-scrollY)/58;
                }
                else
                {
                    // Fix iOS TitleVisibility Flick
                    if (Device.RuntimePlatform == Device.iOS && navBar.TitleOpacity != 0)
                    {
                        navBar.TitleOpacityTo(OpacityStatus.Transparent);
                    }
                    // At the top of the page everything is restored once. The issueNumber opacity
                    // check stops the restore from running again on each event.
                    if (issueNumber.Opacity != 1)
                    {
                        issueNumber.Opacity = comicTitle.Opacity = haveItButton.Opacity = cover.Scale = 1;
                        cover.FadeTo(1, 50);
                        if (ownersStack.IsVisible)
                        {
                            ownersStack.TranslationX = 0;   
                        }
                    }
                }
                // Gives 1 at scrollY 0, 0.5 at scrollY 10 and 0 at scrollY 20. It runs on every
                // event, after the restore above.
                issueNumber.Opacity = haveItButton.Opacity = (COLORED_NAV_BAR_THRESHOLD+CONTENT_PADDING_TOP-scrollY)/(COLORED_NAV_BAR_THRESHOLD+CONTENT_PADDING_TOP); 
            }
        }

        void UpdateNavBarBackground(double scrollY, ScrollDirection direction)
        {
            // If we are scrolling to the top, we should make the navbar opaque immediatelly
            if (direction == ScrollDirection.Downwards)
            {
                // Only when the bar is fully slid off screen (TranslationY equals minus its
                // height) is it made opaque and its title shown, so it comes back solid.
                if (navBar.TranslationY == -NavigationBarHeight)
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
                // Scrolling up into the top padding returns a bar that is not already transparent
                // to lite mode.
                if (scrollY < CONTENT_PADDING_TOP)
                {
                    if (navBar.BackgroundColor.A != 0)
                    {
                        navBar.ModeTo(NavBarMode.Lite);
                    }
                }
            }
        }
            
        void UpdateOwnedState()
        {
            // The button's visual state follows Owned, and Want it is hidden once the comic is
            // owned.
            VisualStateManager.GoToState(haveItButton, (ViewModel.Owned) ? "HaveItOn" : "HaveItOff");
            wantItButton.IsVisible = !ViewModel.Owned;
            if (comicDetailControl != null)
            {
                // Mark as read is available once the comic is read or owned.
                comicDetailControl.MarkReadVisibility = ViewModel.Readed || ViewModel.Owned;
            }
        }
            
        void BuildDialogMenu()
        {
            if (menu == null)
            {
                // Unlimited users get the reading-list pair (for one-shots only) and the read and
                // unread pair. Every user gets Share.
                var options = new List<MenuOption>();
                MenuOption option;
                if (ViewModel.CurrentUserLogged.IsUnlimited)
                {
                    if (ViewModel.Comic.IsOneShot)
                    {
                        option = new MenuOption() { Name = "AddToReadingList", Caption = AppStrings.AddToReadingList, Icon = "mopt_add_to_read.png" };
                        options.Add(option);
                        option = new MenuOption() { Name = "RemoveFromReadingList", Caption = AppStrings.RemoveFromReadingList, Icon = "mopt_add_to_read.png" };
                        options.Add(option); 
                    }
                    option = new MenuOption() { Name = "MarkRead", Caption = AppStrings.MarkRead, Icon = "mopt_read_all.png" };
                    options.Add(option);
                    option = new MenuOption() { Name = "MarkUnread", Caption = AppStrings.MarkUnread, Icon = "mopt_read_all.png" };
                    options.Add(option);
                }

                option = new MenuOption() { Name = "Share", Caption = AppStrings.Share, Icon = "mopt_share.png" };
                options.Add(option);

                menu = new FloatingMenuView() {
                    Items = options,
                    SelectedOptionCommand = ViewModel.OptionSelectedCommand
                };

                // Visibility is set before the menu is added, so options that should be hidden are
                // never shown.
                UpdateMenuVisibilities();

                Grid.SetRow(menu, 0);
                contentGrid.Children.Add(menu);   
            }
            else // Need to update the visibilities
            {
                UpdateMenuVisibilities();
            }

            // Runs on both paths, so opening or closing the menu always follows
            // ViewModel.ShowDialogMenu.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }

        void UpdateMenuVisibilities()
        {
            // Options are matched by Name, so these strings must match the names given in
            // BuildDialogMenu. Options with no case here, such as Share, keep the visibility they
            // already have.
            foreach (MenuOption option in menu.Items)
            {
                switch(option.Name)
                {
                    case "AddToReadingList":
                        // Offered only for an owned, unread comic that is not already on the
                        // reading list.
                        option.IsVisible = ViewModel.Owned && !ViewModel.Readed && !ViewModel.InReadingList;
                        break;
                    case "RemoveFromReadingList":
                        // Shown only while the comic is on the reading list.
                        option.IsVisible = ViewModel.InReadingList;
                        break;
                    case "MarkRead":
                        // MarkRead and MarkUnread are each other's opposite, so exactly one of
                        // them is visible.
                        option.IsVisible = !ViewModel.Readed;
                        break;
                    case "MarkUnread":
                        option.IsVisible = ViewModel.Readed;
                        break;
                     case "MakePrivate":
                        // MyComic is checked for null first, and the two privacy options use
                        // opposite values of Hidden.
                        option.IsVisible = ViewModel.MyComic != null && !ViewModel.MyComic.Hidden;
                        break;
                    case "MakePublic":
                        option.IsVisible = ViewModel.MyComic != null && ViewModel.MyComic.Hidden;
                        break;
                }
            }
        }
    }
}
