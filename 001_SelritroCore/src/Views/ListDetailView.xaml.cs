/*
 * Code-behind for a detail page that builds its list item templates in code, moves header elements
 * down by the navigation bar height, and hands the nav bar to the base class's hide-on-scroll
 * setup. On non-Android platforms, a Scrolled handler raises the nav bar's background alpha from
 * 0.7 to 1 over the first 80 units of scroll. OnNavBarFinished and ResetNavBarBackgroundOpacity
 * adjust that alpha after the nav bar finishes moving. Every method that touches the nav bar
 * changes only the alpha of its background color, never the RGB.
 */
namespace Selritro.Core.Views {
    using Selritro.Core.ViewModel;
    using Selritro.Core.Common;
    using Selritro.Core.Extensions;
    using Selritro.Core.ViewModel.Base;
    using Selritro.Core.Views.Base;
    using Selritro.Core.Views.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListDetailView : ContentPageBase<ListDetailViewModel> {

        /// <summary>
        /// Names the reset animation, so ResetNavBarBackgroundOpacity can tell when one is already
        /// running on navBar and not start a second.
        /// </summary>
        const string NAV_BAR_RESET_BACKGROUND_OPACITY_ANIMATION = "animateResetBackgroundOpacity";
        /// <summary>
        /// Scroll offset under which, when scrolling upward, the bar fades back to its default
        /// translucency; it is also passed as the threshold to the base hide setup.
        /// </summary>
        const int COLORED_NAV_BAR_THRESHOLD = 10;
        const double NAV_BAR_DEFAULT_OPACITY = 0.7;


        public ListDetailView(IViewModel vm) : base(vm) {
            InitializeComponent();

            headerCovers.ItemTemplate = CreateHeaderCoverTemplate();
            comicsGrid.ItemTemplate = CreateComicTemplate();
            BindableLayout.SetItemTemplate(commentsList, CreateCommentTemplate());

            header.HeightRequest = header.HeightRequest + CommonSettings.NavigationBarHeight;
            // Uses 120 when no item height is set, so the covers grow by the same nav bar height
            // as the header.
            headerCovers.ItemHeightRequest = (headerCovers.ItemHeightRequest ?? 120d) + CommonSettings.NavigationBarHeight;
            // title and type are placed in an AbsoluteLayout; this pushes their top below the nav
            // bar that overlays the content.
            UpdateBounds(title);
            UpdateBounds(type);
            // Set the NavBar background color and then the rest of colors will adapt
            // The opacity will change, this is because the navbar colors won't be the same when scrolling upwards or downwards
            navBar.BackgroundColor = ((Color)Application.Current.Resources["BackgroundNegative"]).SetOpacity(NAV_BAR_DEFAULT_OPACITY);
            SetFullHideableNavBar(navBar, contentScroll, COLORED_NAV_BAR_THRESHOLD, null);

            // Android and iOS scroll differently, hence why we have to avoid the scroll on Android.
            if (Device.RuntimePlatform == Device.Android) {
                contentScroll.Padding = new Thickness(0);
                // Returning here means Android never gets the Scrolled handler, so the gradual
                // alpha ramp runs only on other platforms.
                return;
            }
            contentScroll.Margin = new Thickness(0);
            contentScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
            contentScroll.Scrolled += ContentScroll_Scrolled;
        }

        protected override void OnViewModelLoaded(bool isRefresh = false)
        {
            if (ViewModel.Details != null)
            {
                detailContent.IsVisible = true;
                // Refreshes skip LoadComics, so comics are requested only on a load that is not a
                // refresh and has details.
                if (!isRefresh)
                    ViewModel.LoadComics();
            }
            // The loader is hidden whether or not details arrived; with null Details the content
            // simply stays hidden.
            loader.IsRunning = loader.IsVisible = false;

        }

        protected override void OnNavBarFinished(double scrollY, CommonEnums.ScrollDirection direction) {
            // #53 - Manage when to show navbar and when to not
            if (direction == CommonEnums.ScrollDirection.Downwards) {
                // A translation of minus the bar height means the bar is fully hidden upward, and
                // at that point its background is made fully opaque.
                if (navBar.TranslationY == -Selritro.Core.Common.CommonSettings.NavigationBarHeight)
                    if (navBar.BackgroundColor.A != 1)
                        navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(1);
            } else {
                // Near the top while scrolling up, the alpha is animated back to 0.7 rather than
                // set at once.
                if (scrollY < COLORED_NAV_BAR_THRESHOLD)
                    if (navBar.BackgroundColor.A != NAV_BAR_DEFAULT_OPACITY)
                        ResetNavBarBackgroundOpacity();
            }
        }

        void ContentScroll_Scrolled(object sender, ScrolledEventArgs e) {
            // A negative offset means the content was pulled past its top, and the bar keeps its
            // default alpha.
            if (e.ScrollY < 0) {
                if (navBar.BackgroundColor.A != NAV_BAR_DEFAULT_OPACITY)
                    navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(NAV_BAR_DEFAULT_OPACITY);
            } else if (e.ScrollY < 80) {
                // Example: ScrollY 40 gives step 0.5 and an alpha of 0.7 + 0.15 = 0.85; from 80
                // upward the alpha is held at 1.
                var step = e.ScrollY / 80;
                var value = NAV_BAR_DEFAULT_OPACITY + step * 0.3;
                if (value >= NAV_BAR_DEFAULT_OPACITY)
                    navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(value);
            } else if (navBar.BackgroundColor.A != 1)
                navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(1);
        }

        void ResetNavBarBackgroundOpacity() {
            // Without this check, every scroll event during a fade would restart the animation
            // from the alpha it had reached so far.
            if (navBar.AnimationIsRunning(NAV_BAR_RESET_BACKGROUND_OPACITY_ANIMATION))
                return;
            if (navBar.BackgroundColor.A == NAV_BAR_DEFAULT_OPACITY)
                return;
            var resetOpacityAnim = 250u;
            var restoreOpacityAnimation = new Animation(UpdateNavBarOpacity, navBar.BackgroundColor.A, NAV_BAR_DEFAULT_OPACITY);

            // Runs in 16 ms frames over 250 ms with cubic easing, and each frame passes the
            // interpolated alpha to UpdateNavBarOpacity.
            restoreOpacityAnimation.Commit(navBar, NAV_BAR_RESET_BACKGROUND_OPACITY_ANIMATION, 16, resetOpacityAnim, Easing.CubicInOut);
        }

        void UpdateBounds(Xamarin.Forms.View v) {
            var r = AbsoluteLayout.GetLayoutBounds(v);
            // Only the top changes, and each call adds the offset again, so calling this twice on
            // one view shifts it twice.
            var y = AbsoluteLayout.GetLayoutBounds(v).Top + CommonSettings.NavigationBarHeight;
            r = new Rectangle(r.X, y, r.Width, r.Height);
            AbsoluteLayout.SetLayoutBounds(v, r);
        }

        void UpdateNavBarOpacity(double value) {
            navBar.BackgroundColor = Color.FromRgba(navBar.BackgroundColor.R, navBar.BackgroundColor.G, navBar.BackgroundColor.B, value);
        }

        object FindResource(string key) {
            object value;
            // Page resources are checked first, then application resources, and null is returned
            // when neither has the key.
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }

        DataTemplate CreateHeaderCoverTemplate() {
            return new DataTemplate(() => {
                var cover = new Image {
                    Aspect = Aspect.AspectFill
                };
                cover.SetBinding(Image.SourceProperty, new Binding("SafeCover", converter: FindResource("ImageStringToUrlConverter") as IValueConverter, converterParameter: "0"));
                return cover;
            });
        }

        DataTemplate CreateComicTemplate() {
            return new DataTemplate(() => new ListComicView());
        }

        DataTemplate CreateCommentTemplate() {
            return new DataTemplate(() => {
                var comment = new UserCommentView();
                // Taking the source from contentPage routes taps to the page-level command rather
                // than to a property of each comment item.
                comment.SetBinding(UserCommentView.UserTapCommandProperty, new Binding("BindingContext.NavigateToUserProfileCommand", source: contentPage));
                return comment;
            });
        }
    }
}
