/*
 * Binds a typed view model to a page, runs its load or refresh on each appearance and can tie a
 * CustomNavBar to a scrolling view. Setting the view model as BindingContext fills ViewModel.
 * OnAppearing applies status bar colours, calls OnAttached and then LoadViewModel, while
 * OnDisappearing sets IsDisappearing so a load still awaiting stops before touching the view
 * model. The SetHideableShadowNavBar overloads toggle the bar shadow past a scroll threshold. The
 * SetFullHideableNavBar overloads slide the bar off screen on Android and otherwise keep it fixed
 * above content pushed down by a top margin. Both scroll modes share prevScrollY and report each
 * change of offset to OnNavBarFinished.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Controls;

namespace Selritro.Core.Views.Base
{
    /// <summary>
    /// OnAppearing on iOS calls OnCreated only while isCreated is false, so an override that skips
    /// the base call runs on every appearance.
    /// </summary>
    public class ContentPageLite : ContentPage
    {
        protected bool isCreated;

        public virtual void OnCreated()
        {
            isCreated = true;
        }
    }

    public partial class ContentPageBase<TViewModel> : ContentPageLite, IContentPageLifeCicle, IContentPageVisibilityStatus, IStatusBar
        where TViewModel : ViewModelBase
    {
        /// <summary>
        /// The bar the scroll handlers move; each Set call replaces it, so one page drives one bar.
        /// </summary>
        private CustomNavBar navBar;
        private ScrollView contentScroll;
        private ListView contentList;
        private CollectionView contentCollection;
        /// <summary>
        /// Offset from the last scroll event that changed position, shared by both scroll modes for
        /// direction and for seeding a checkpoint.
        /// </summary>
        private double prevScrollY;
        /// <summary>
        /// Offset at or below which the full-hide mode keeps the bar fully shown.
        /// </summary>
        private double navBarThreshold;
        private bool hidingNavBarShadowCanHide;
        /// <summary>
        /// Scroll offset and bar translation captured when the bar starts moving in the current
        /// direction; -1 means no checkpoint is held.
        /// </summary>
        private double checkpointScroll;
        private double checkpointNavBar;
        /// <summary>
        /// Offset past which shadow mode shows the shadow; null leaves the shadow untouched by
        /// scrolling.
        /// </summary>
        private double? fixNavBarShadowThreshold;

        protected TViewModel ViewModel { get; private set; }
        public bool IsDisappearing { get; set; }
        public StatusBarForegroundMode StatusBarForeground { get; set; }
        public Color StatusBarBackground { get; set; }

        /// <summary>
        /// The view model is set as BindingContext, so OnBindingContextChanged assigns ViewModel.
        /// </summary>
        public ContentPageBase(IViewModel vm)
        {
            BindingContext = vm;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so both handlers are removed from
        /// every registered view whatever mode it used.
        /// </summary>
        ~ContentPageBase()
        {
            if (contentScroll != null)
            {
                contentScroll.Scrolled -= HideableShadowNavBarScrolled;
                contentScroll.Scrolled -= FullHideableNavBarScrolled;
            }

            if (contentList != null)
            {
                contentList.Scrolled -= HideableShadowNavBarScrolled;
                contentList.Scrolled -= FullHideableNavBarScrolled;
            }

            if (contentCollection != null)
            {
                contentCollection.Scrolled -= HideableShadowNavBarScrolled;
                contentCollection.Scrolled -= FullHideableNavBarScrolled;
            }
        }

        public void SetHideableShadowNavBar(CustomNavBar navBar, ScrollView scrollView)
        {
            // The app resource DefaultNavBarScrollThreshold must be stored as a double or the cast
            // throws.
            SetHideableShadowNavBar(navBar, scrollView, (double)Application.Current.Resources["DefaultNavBarScrollThreshold"]);
        }

        public void SetHideableShadowNavBar(CustomNavBar navBar, ListView listView)
        {
            SetHideableShadowNavBar(navBar, listView, (double)Application.Current.Resources["DefaultNavBarScrollThreshold"]);
        }

        public void SetHideableShadowNavBar(CustomNavBar navBar, ScrollView scrollView, double threshold)
        {
            // The shadow starts hidden and the first scroll past the threshold shows it.
            navBar.ShowShadow = false;
            this.navBar = navBar;
            this.fixNavBarShadowThreshold = threshold;
            scrollView.Scrolled += HideableShadowNavBarScrolled;
            this.contentScroll = scrollView;
        }

        public void SetHideableShadowNavBar(CustomNavBar navBar, ListView listView, double threshold)
        {
            navBar.ShowShadow = false;
            this.navBar = navBar;
            this.fixNavBarShadowThreshold = threshold;
            listView.Scrolled += HideableShadowNavBarScrolled;
            this.contentList = listView;
        }

        /// <summary>
        /// CollectionView raises Scrolled with ItemsViewScrolledEventArgs, so this binds the
        /// overload that reads VerticalOffset.
        /// </summary>
        public void SetHideableShadowNavBar(CustomNavBar navBar, CollectionView listView, double threshold)
        {
            navBar.ShowShadow = false;
            this.navBar = navBar;
            this.fixNavBarShadowThreshold = threshold;
            listView.Scrolled += HideableShadowNavBarScrolled;
            this.contentCollection = listView;
        }

        public void SetFullHideableNavBar(CustomNavBar navBar, ListView listView)
        {
            // Passes a hide threshold of 0, so the bar moves on any scroll above the top, and uses
            // the resource value as shadow threshold, which turns shadow handling on in both
            // platform branches.
            SetFullHideableNavBar(navBar, listView, 0, (double)Application.Current.Resources["DefaultNavBarScrollThreshold"]);
        }

        public void SetFullHideableNavBar(CustomNavBar navBar, CollectionView listView)
        {
            SetFullHideableNavBar(navBar, listView, 0, (double)Application.Current.Resources["DefaultNavBarScrollThreshold"]);
        }

        public void SetFullHideableNavBar(CustomNavBar navBar, ScrollView scrollView)
        {
            SetFullHideableNavBar(navBar, scrollView, 0, (double)Application.Current.Resources["DefaultNavBarScrollThreshold"]);
        }

        public void SetFullHideableNavBar(CustomNavBar navBar, ListView listView, double threshold, double? shadowThreshold)
        {
            FullHideableNavBarInitialization(navBar, listView, threshold, shadowThreshold != null);

            // On Android the padding effect offsets the first row by the bar height so it is not
            // hidden beneath the bar while it is shown.
            if (Device.RuntimePlatform == Device.Android)
            {
                listView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
                listView.Effects.Add(new ListViewPaddingEffect { Padding = new Thickness(0, CommonSettings.NavigationBarHeight, 0, 0) });
                listView.Effects.Add(new ScrollViewNoOverScrollEffect());
                listView.Scrolled += FullHideableNavBarScrolled;
                this.contentList = listView;

            }
            else if (shadowThreshold != null)
            {
                // Outside Android the bar never slides; with a shadow threshold it gets the
                // shadow-only behaviour instead.
                SetHideableShadowNavBar(navBar, listView, (double)shadowThreshold);
            }
        }

        public void SetFullHideableNavBar(CustomNavBar navBar, CollectionView listView, double threshold, double? shadowThreshold)
        {
            FullHideableNavBarInitialization(navBar, listView, threshold, shadowThreshold != null);

            if (Device.RuntimePlatform == Device.Android)
            {
                listView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
                listView.Effects.Add(new ListViewPaddingEffect { Padding = new Thickness(0, CommonSettings.NavigationBarHeight, 0, 0) });
                listView.Effects.Add(new ScrollViewNoOverScrollEffect());
                listView.Scrolled += FullHideableNavBarScrolled;
                this.contentCollection = listView;

            }
            else if (shadowThreshold != null)
            {
                SetHideableShadowNavBar(navBar, listView, (double)shadowThreshold);
            }
        }

        public void SetFullHideableNavBar(CustomNavBar navBar, ScrollView scrollView, double threshold, double? shadowThreshold = null)
        {
            FullHideableNavBarInitialization(navBar, scrollView, threshold, shadowThreshold != null);

            if (Device.RuntimePlatform == Device.Android)
            {
                scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
                // Keeps the other padding sides and adds the bar height to any existing top
                // padding.
                scrollView.Padding = new Thickness(scrollView.Padding.Left, scrollView.Padding.Top + CommonSettings.NavigationBarHeight, scrollView.Padding.Right, scrollView.Padding.Bottom);
                scrollView.Effects.Add(new ScrollViewNoOverScrollEffect());
                scrollView.Scrolled += FullHideableNavBarScrolled;
                this.contentScroll = scrollView;

            }
            else if (shadowThreshold != null)
            {
                SetHideableShadowNavBar(navBar, scrollView, (double)shadowThreshold);
            }
        }

        public void InitializeAd(Grid contentGrid)
        {
            // The ad row is added only for users without unlimited status, and ViewModel must
            // already be set. The Auto row is appended last, so a grid with 2 rows places the ad
            // at row index 2.
            if (!ViewModel.CurrentUserLogged.IsUnlimited)
            {
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var adView = new AdZoneView
                {
                    ShowAd = true,
                    BackgroundColor = ColorHelper.Theme("AdZoneBg")
                };
                adView.SetValue(Grid.RowProperty, contentGrid.RowDefinitions.Count - 1);
                contentGrid.Children.Add(adView);
            }
        }

        protected override void OnBindingContextChanged()
        {
            // A BindingContext that is not a TViewModel leaves ViewModel null, which makes
            // OnAppearing and OnDisappearing skip their hooks.
            this.ViewModel = this.BindingContext as TViewModel;
            base.OnBindingContextChanged();
        }

        protected override async void OnAppearing()
        {
            IsDisappearing = false;
            // The null-conditional call skips status bar styling when no IStatusBarService is
            // registered.
            DependencyService.Get<IStatusBarService>()?.SetColor(StatusBarBackground, StatusBarForeground);

            base.OnAppearing();

            if (ViewModel != null)
            {
                OnAttached();

                // On iOS OnCreated is invoked from the first appearance that has a view model.
                if (Device.RuntimePlatform == Device.iOS && !isCreated)
                {
                    OnCreated();
                }

                // IsDisappearing can be set while OnAttached or OnCreated runs; if so loading is
                // skipped for this appearance.
                if (!IsDisappearing)
                {
                    await LoadViewModel();
                }
            }
        }

        protected override void OnDisappearing()
        {
            IsDisappearing = true;

            if (ViewModel != null)
            {
                OnDetached();
            }

            base.OnDisappearing();
        }

        protected virtual void OnAttached()
        { }

        protected virtual void OnDetached()
        { }

        public virtual void OnDestroyed(bool clearContext = false)
        {
            if (clearContext)
            {
                // Setting BindingContext to null runs OnBindingContextChanged, which again yields
                // a null ViewModel, so later lifecycle calls skip their hooks.
                ViewModel = null;
                BindingContext = null;
            }
        }

        /// <summary>
        /// Runs a full load while ForceLoad is set, otherwise a refresh when NeedRefresh asks for
        /// one. Each path awaits Preload first and rechecks IsDisappearing afterward, since the
        /// page may have been left during the await. A false Preload leaves ForceLoad true, so the
        /// full load is tried again on the next appearance.
        /// </summary>
        protected virtual async Task LoadViewModel()
        {
            if (ViewModel.ForceLoad)
            {
                if (await ViewModel.Preload())
                {
                    if (!IsDisappearing)
                    {
                        ViewModel.Load();
                        // Cleared only after Load, so later appearances take the refresh path.
                        ViewModel.ForceLoad = false;
                        OnViewModelLoaded(false);
                        // Postload is awaited after OnViewModelLoaded, so subclasses see the
                        // loaded data first.
                        await ViewModel.Postload();
                    }
                }
            }
            else if (ViewModel.NeedRefresh())
            {
                if (await ViewModel.Preload(true))
                {
                    if (!IsDisappearing)
                    {
                        ViewModel.Refresh();
                        OnViewModelLoaded(true);
                    }
                }
            }
        }

        protected virtual void OnViewModelLoaded(bool isRefresh)
        { }

        protected virtual void OnNavBarFinished(double scrollY, ScrollDirection direction)
        { }

        protected async Task WaitForPageAnimation()
        {
            // Only Android waits PageAnimationLength; elsewhere the task completes at once.
            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(CommonSettings.PageAnimationLength);
            }
        }

        private ScrollDirection GetScrollDirection(double scrollY)
        {
            // Equal offsets count as upwards, but both scroll handlers call this only after the
            // offset has changed.
            return scrollY <= prevScrollY ? ScrollDirection.Upwards : ScrollDirection.Downwards;
        }

        private void HideableShadowNavBarScrolled(object sender, ScrolledEventArgs e)
        {
            OnHideableShadowNavBarScrolled(e.ScrollY);
        }

        private void HideableShadowNavBarScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            OnHideableShadowNavBarScrolled(e.VerticalOffset);
        }

        private void OnHideableShadowNavBarScrolled(double scrollY)
        {
            // Repeated events at the same offset are ignored, so OnNavBarFinished fires only on
            // real movement.
            if (scrollY != prevScrollY)
            {
                if (fixNavBarShadowThreshold != null)
                {
                    // With threshold 10, offset 10 hides the shadow and offset 10.5 shows it.
                    navBar.ShowShadow = scrollY > (double)fixNavBarShadowThreshold;
                }

                var direction = GetScrollDirection(scrollY);
                prevScrollY = scrollY;
                OnNavBarFinished(scrollY, direction);
            }
        }

        /// <summary>
        /// On Android stores the bar and thresholds for the scroll handler. Elsewhere the bar stays
        /// fixed, so the content's top margin is replaced by the bar height and the safe-area
        /// effect is added; navBar is not stored in that branch.
        /// </summary>
        private void FullHideableNavBarInitialization(CustomNavBar navBar, View scrollableView, double threshold, bool shadowCanHide)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                navBar.ShowShadow = false;
                this.navBar = navBar;
                this.navBarThreshold = threshold;
                this.hidingNavBarShadowCanHide = shadowCanHide;
                scrollableView.Effects.Add(new ScrollViewNoOverScrollEffect());
            }
            else
            {
                scrollableView.Margin = new Thickness(scrollableView.Margin.Left, CommonSettings.NavigationBarHeight, scrollableView.Margin.Right, scrollableView.Margin.Bottom);
                scrollableView.Effects.Add(new ScrollViewNoSafeAreaEffect());
            }
        }

        private void FullHideableNavBarScrolled(object sender, ScrolledEventArgs e)
        {
            OnFullHideableNavBarScrolled(e.ScrollY);
        }

        private void FullHideableNavBarScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            OnFullHideableNavBarScrolled(e.VerticalOffset);
        }

        private void OnFullHideableNavBarScrolled(double scrollY)
        {
            if (scrollY != prevScrollY)
            {
                var direction = GetScrollDirection(scrollY);

                // Above the threshold the bar follows the scroll from the checkpoint, clamped
                // between -Height and 0. With bar height 56 and checkpoint (100, 0), scrolling
                // down to 120 gives 100-120+0 = -20, and at 200 the value -100 clamps to -56,
                // fully hidden. Scrolling back up from 200 to 190 sets checkpoint (200, -56) and
                // gives -46.
                if (scrollY > navBarThreshold)
                {
                    (double cpScroll, double cpNavBar) = GetCheckpoint(direction);

                    // A -1 checkpoint means the bar is already at its end for this direction, so
                    // its position is left as is.
                    if (cpScroll > -1)
                    {
                        navBar.TranslationY = System.Math.Min(System.Math.Max(cpScroll - scrollY + cpNavBar, -navBar.Height), 0);
                    }

                    // The shadow appears once the bar is fully hidden and is turned off again only
                    // by ResetFullHideableNavBar.
                    if (hidingNavBarShadowCanHide && navBar.TranslationY == -navBar.Height)
                    {
                        navBar.ShowShadow = true;
                    }
                }
                else
                {
                    // At or below the threshold the bar snaps fully back and the checkpoint is
                    // cleared.
                    ResetFullHideableNavBar();
                }

                prevScrollY = scrollY;
                OnNavBarFinished(scrollY, direction);
            }
        }

        /// <summary>
        /// Keeps a checkpoint while the bar still has room to move in the current direction,
        /// capturing one only when none is held. When the bar has reached its end for that
        /// direction, 0 going up or -Height going down, the checkpoint is cleared, so a later
        /// change of direction starts a new one.
        /// </summary>
        private (double, double) GetCheckpoint(ScrollDirection direction)
        {
            if (direction == ScrollDirection.Upwards && navBar.TranslationY != 0 ||
                direction == ScrollDirection.Downwards && navBar.TranslationY != -navBar.Height)
            {
                if (checkpointScroll == -1)
                {
                    // The previous offset is used rather than the new one, so the scroll step that
                    // creates the checkpoint already moves the bar.
                    checkpointScroll = prevScrollY;
                    checkpointNavBar = navBar.TranslationY;
                }
            }
            else
            {
                checkpointScroll = -1;
                checkpointNavBar = -1;
            }

            return (checkpointScroll, checkpointNavBar);
        }

        private void ResetFullHideableNavBar()
        {
            navBar.TranslationY = 0;
            checkpointScroll = -1;
            checkpointNavBar = -1;

            if (hidingNavBarShadowCanHide)
            {
                navBar.ShowShadow = false;
            }
        }
    }
}
