/*
 * Builds a user profile page whose navigation bar fades from transparent to opaque as the content
 * scrolls. The constructor sizes the header, creates item templates and wires view-model commands,
 * and on iOS it also subscribes a scroll handler. Two view-model events drive updates. When the
 * model loads, the counts, lists and empty messages are copied straight onto named controls. When
 * FollowState changes, the follow button switches visual state. Nav-bar opacity is set in three
 * places: the scroll handler, the OnNavBarFinished override, and a named fade-out animation that
 * runs at most once at a time.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileView : ContentPageBase<UserProfileViewModel>
    {

        #region Constants

        /// <summary>
        /// Key for the fade-out animation, used both to check whether it is already running and to
        /// commit it on the nav bar.
        /// </summary>
        private const string NAV_BAR_RESET_BACKGROUND_OPACITY_ANIMATION = "animateResetBackgroundOpacity";
        /// <summary>
        /// Scroll offset below which the nav bar is treated as uncoloured; passed to the hideable
        /// nav bar setup and checked again in OnNavBarFinished.
        /// </summary>
        private const int COLORED_NAV_BAR_THRESHOLD = 10;
        private const int BACKGROUND_IMAGE_HEIGHT = 150;

        #endregion

        #region Fields

        /// <summary>
        /// Scroll distance over which the nav bar opacity ramps from 0 to 1; for example, a 50-unit
        /// nav bar height gives 150 - 50 = 100.
        /// </summary>
        private readonly double headerHeight;

        #endregion

        #region Constructors

        public UserProfileView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            headerHeight = BACKGROUND_IMAGE_HEIGHT - CommonSettings.NavigationBarHeight;
            backgroundImage.HeightRequest = BACKGROUND_IMAGE_HEIGHT;
            // The content block is 205 units tall minus the nav bar height, so it shrinks by
            // however much space the bar takes.
            content.HeightRequest = 205 - CommonSettings.NavigationBarHeight;
            // The nav bar starts fully transparent because the default of a double is 0.
            navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(default);

            SetFullHideableNavBar(navBar, contentScroll, COLORED_NAV_BAR_THRESHOLD, null);

            libraryComics.ItemTemplate = CreateFirstCoverTemplate();
            wantedComics.ItemTemplate = CreateSecondCoverTemplate();
            galleryImages.ItemTemplate = CreateCoverImageTemplate();
            BindableLayout.SetItemTemplate(sampleLists, CreateProfileListTemplate());

            // Commands and tap recognizers are attached only when the view model asks for a forced
            // load; otherwise the controls stay without commands.
            if (ViewModel.ForceLoad)
                SetCommands();

            // Only on iOS is the content pushed below the nav bar and the manual scroll handler
            // attached, so MyContent_Scrolled runs only on that platform.
            if (Device.RuntimePlatform == Device.iOS)
            {
                content.Margin = new Thickness(0, CommonSettings.NavigationBarHeight, 0, 0);
                contentScroll.Margin = new Thickness(0);
                contentScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
                contentScroll.Scrolled += MyContent_Scrolled;
            }

            ViewModel.ModelLoaded += Vm_ModelLoaded;
            ViewModel.PropertyChanged += Vm_PropertyChanged;
        }

        /// <summary>
        /// Detaching the Scrolled handler is harmless on other platforms, because removing a
        /// handler that was never added leaves the event unchanged.
        /// </summary>
        ~UserProfileView()
        {
            contentScroll.Scrolled -= MyContent_Scrolled;
            ViewModel.ModelLoaded -= Vm_ModelLoaded;
            ViewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Does nothing while User is null. A blocked relation makes the nav bar opaque at once
        /// before the controls are filled.
        /// </summary>
        private void Vm_ModelLoaded(object sender, EventArgs e)
        {
            if (ViewModel.User != null)
            {
                if (ViewModel.User.CurrentUserRelation == (int)UserRelation.IsBlocked)
                {
                    navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(1);
                }
                LoadBindingContext();
            }
        }

        /// <summary>
        /// The FollowState string is used directly as the visual state name of the follow button.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.FollowState))
            {
                VisualStateManager.GoToState(userButton, ViewModel.FollowState);
            }
        }

        /// <summary>
        /// Navigation is ignored while the view model is busy or when there are no lists, so a
        /// selection during loading does nothing.
        /// </summary>
        private void SampleLists_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!ViewModel.IsBusy && ViewModel.Lists != null && ViewModel.Lists.Count > 0)
                ViewModel.NavigateToListCommand.Execute(e.SelectedItem);
        }

        /// <summary>
        /// Scrolling down with the bar fully hidden, meaning TranslationY is exactly minus the bar
        /// height, makes it opaque. Scrolling up to within 10 units of the top starts the fade-out
        /// unless the bar is already transparent.
        /// </summary>
        protected override void OnNavBarFinished(double scrollY, ScrollDirection direction)
        {
            if (direction == ScrollDirection.Downwards)
            {
                if (navBar.TranslationY == -CommonSettings.NavigationBarHeight)
                {
                    if (navBar.BackgroundColor.A != 1)
                    {
                        navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(1);
                    }
                }
            }
            else
            {
                if (scrollY < COLORED_NAV_BAR_THRESHOLD)
                {
                    if (navBar.BackgroundColor.A != 0)
                    {
                        ResetNavBarBackgroundOpacity();
                    }
                }
            }
        }

        /// <summary>
        /// Negative ScrollY is overscroll at the top, and the header image grows by that amount;
        /// ScrollY -30 gives a height of 180. Within the header range, opacity is ScrollY /
        /// headerHeight, so with headerHeight 100 a ScrollY of 40 gives 0.4 and the title is
        /// cleared. Past the header, the bar becomes opaque and shows the cleaned nickname if a
        /// nickname exists.
        /// </summary>
        private void MyContent_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (e.ScrollY < 0)
            {
                backgroundImage.HeightRequest = BACKGROUND_IMAGE_HEIGHT + -e.ScrollY;
            }

            if (e.ScrollY <= headerHeight)
            {
                if (!string.IsNullOrEmpty(navBar.Title))
                {
                    navBar.Title = null;
                }

                navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(e.ScrollY / headerHeight);
            }
            else
            {
                if (!string.IsNullOrEmpty(ViewModel.User?.Nickname))
                {
                    navBar.Title = ViewModel.User.CleanNickname;
                }

                if (navBar.BackgroundColor.A != 1)
                {
                    navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(1);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Several controls share one command; for example, the library quick card, its title and
        /// its "see more" all navigate to the user library.
        /// </summary>
        private void SetCommands()
        {
            navBar.NavigationCommand = ViewModel.GoBackCommand;
            navBar.FirstActionCommand = ViewModel.ShowDialogMenuCommand;

            following.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToFollowingCommand });
            userButton.Command = ViewModel.UserButtonCommand;

            collectionsQuickCard.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToUserLibraryCommand });
            wantedQuickCard.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToUserWantedCommand });

            libraryTitle.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToUserLibraryCommand });
            seeMoreLibrary.Command = ViewModel.NavigateToUserLibraryCommand;
            libraryComics.SelectedItemCommand = ViewModel.ItemSelectedCommand;

            wantedTitle.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToUserWantedCommand });
            seeMoreWanted.Command = ViewModel.NavigateToUserWantedCommand;
            wantedComics.SelectedItemCommand = ViewModel.ItemSelectedCommand;

            galleryTitle.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToUserDedicationsCommand });
            seeMoreGallery.Command = ViewModel.NavigateToUserDedicationsCommand;
            galleryImages.SelectedItemCommand = ViewModel.ItemSelectedCommand;

            listsTitle.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToCreatedListsCommand });
            seeMoreLists.Command = ViewModel.NavigateToCreatedListsCommand;

            likeListCount.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToFavoriteListsCommand });

            floatingMenu.SelectedOptionCommand = ViewModel.OptionSelectedCommand;
        }

        /// <summary>
        /// Values are copied onto controls once per model load rather than bound, so later
        /// view-model changes to these properties do not appear until ModelLoaded fires again. For
        /// each section, "see more" is shown only when the empty message is null or empty, and the
        /// message is shown in the opposite case.
        /// </summary>
        private void LoadBindingContext()
        {
            comicCount.Text = ViewModel.User.ComicsCount.ToString();
            followingCount.Text = ViewModel.User.FollowingCount.ToString();
            pro.IsVisible = ViewModel.User.IsUnlimited;
            nickname.Text = ViewModel.User.Nickname;

            collectionsCount.Text = ViewModel.User.CollectionsCount.ToString();
            wantedCount.Text = ViewModel.User.WantedCount.ToString();

            seeMoreLibrary.IsVisible = string.IsNullOrEmpty(ViewModel.LibraryEmptyMessage);
            libraryEmptyMessage.Text = ViewModel.LibraryEmptyMessage;
            libraryEmptyMessage.IsVisible = !string.IsNullOrEmpty(ViewModel.LibraryEmptyMessage);
            libraryComics.ItemsSource = ViewModel.LibraryComics;

            seeMoreWanted.IsVisible = string.IsNullOrEmpty(ViewModel.WantedEmptyMessage);
            wantedEmptyMessage.Text = ViewModel.WantedEmptyMessage;
            wantedEmptyMessage.IsVisible = !string.IsNullOrEmpty(ViewModel.WantedEmptyMessage);
            wantedComics.ItemsSource = ViewModel.WantedComics;

            seeMoreGallery.IsVisible = string.IsNullOrEmpty(ViewModel.DedicationsEmptyMessage);
            galleryEmptyMessage.Text = ViewModel.DedicationsEmptyMessage;
            galleryEmptyMessage.IsVisible = !string.IsNullOrEmpty(ViewModel.DedicationsEmptyMessage);
            galleryImages.ItemsSource = ViewModel.Dedications;

            // The lists section decides "see more" from NoLists instead of from its empty message,
            // unlike the sections above.
            seeMoreLists.IsVisible = !ViewModel.NoLists;
            listsEmptyMessage.Text = ViewModel.ListsEmptyMessage;
            listsEmptyMessage.IsVisible = !string.IsNullOrEmpty(ViewModel.ListsEmptyMessage);
            BindableLayout.SetItemsSource(sampleLists, ViewModel.Lists);
            sampleLists.IsVisible = ViewModel.Lists != null;

            listsSeparator.IsVisible = ViewModel.UserLikeListsCount > 0;
            likeListCount.IsVisible = ViewModel.UserLikeListsCount > 0;
            likeLists.Text = ViewModel.UserLikeListsString;
        }

        /// <summary>
        /// Animates the nav bar alpha from its current value to 0 over 250 ms in 16 ms steps with
        /// cubic easing, keeping RGB. The named-animation check stops a second fade from starting
        /// while one runs.
        /// </summary>
        private void ResetNavBarBackgroundOpacity()
        {
            if (!navBar.AnimationIsRunning(NAV_BAR_RESET_BACKGROUND_OPACITY_ANIMATION))
            {
                if (BackgroundColor.A != 0)
                {
                    uint time = 250;

                    new Animation(value =>
                    {
                        navBar.BackgroundColor = Color.FromRgba(
                            navBar.BackgroundColor.R,
                            navBar.BackgroundColor.G,
                            navBar.BackgroundColor.B,
                            value);
                    }, navBar.BackgroundColor.A, 0)
                        .Commit(navBar, NAV_BAR_RESET_BACKGROUND_OPACITY_ANIMATION, 16, time, Easing.CubicInOut);
                }
            }
        }

        void UpdateNavBarOpacity(double value)
        {
            navBar.BackgroundColor = Color.FromRgba(navBar.BackgroundColor.R, navBar.BackgroundColor.G, navBar.BackgroundColor.B, value);
        }

        #endregion

        #region Templates

        /// <summary>
        /// The two cover templates are identical; both build images through CreateCoverImage.
        /// </summary>
        DataTemplate CreateFirstCoverTemplate()
        {
            return new DataTemplate(CreateCoverImage);
        }

        DataTemplate CreateSecondCoverTemplate()
        {
            return new DataTemplate(CreateCoverImage);
        }

        /// <summary>
        /// Binds Source to each item's SafeImage through the shared URL converter with parameter
        /// "0", over a grey placeholder background.
        /// </summary>
        Image CreateCoverImage()
        {
            var image = new Image
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = (Color)GetStaticResource("CoverBackGrey")
            };
            image.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                converter: (IValueConverter)GetStaticResource("ImageStringToUrlConverter"),
                converterParameter: "0"));
            return image;
        }

        /// <summary>
        /// Same image setup as CreateCoverImage except the converter parameter is "5".
        /// </summary>
        private DataTemplate CreateCoverImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = (Color)GetStaticResource("CoverBackGrey")
                };
                image.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                    converter: (IValueConverter)GetStaticResource("ImageStringToUrlConverter"),
                    converterParameter: "5"));
                return image;
            });
        }

        /// <summary>
        /// Each list item's tap command is bound with this page as the source, so it reaches the
        /// page's view model instead of the item's own binding context.
        /// </summary>
        private DataTemplate CreateProfileListTemplate()
        {
            return new DataTemplate(() =>
            {
                var profileList = new ProfileListView();
                profileList.SetBinding(ProfileListView.ItemTapCommandProperty,
                    new Binding("BindingContext.NavigateToListCommand", source: this));
                return profileList;
            });
        }

        /// <summary>
        /// Looks in the page resources first, then in the application resources, and throws
        /// KeyNotFoundException naming the key if neither has it.
        /// </summary>
        object GetStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException(key);
        }

        #endregion

    }
}
