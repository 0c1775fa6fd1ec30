using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class RafflesView : ContentPageBase<RafflesViewModel>
    {
        #region Constants

        const double HEADER_IMAGE_TOP_MARGIN = 65;

        #endregion

        #region Fields

        readonly double _scrollingSpace;

        #endregion

        #region Lifecycle

        public RafflesView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // Measured from the XAML values before the iOS margin change below, so the fade
            // distance ignores the safe-area offset. Example: height 200 and top margin 65 give
            // 265, so the bar is fully opaque after 265 points of scroll.
            _scrollingSpace = headerImage.HeightRequest + headerImage.Margin.Top;

            SetFullHideableNavBar(navBar, contentScroll);

            if (Device.RuntimePlatform == Device.Android)
            {
                // Android offsets the header below the bar by taking the bar height off the
                // margin.
                headerImage.Margin = new Thickness(0, HEADER_IMAGE_TOP_MARGIN + CommonSettings.TopSafeSpace - CommonSettings.NavigationBarHeight, 0, 0);
                return;
            }

            // iOS starts with a transparent bar; scrolling fades it in.
            navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(0);
            headerImage.Margin = new Thickness(0, HEADER_IMAGE_TOP_MARGIN + CommonSettings.TopSafeSpace, 0, 0);

            contentScroll.Margin = new Thickness(0);
            contentScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            contentScroll.Scrolled += ContentScroll_Scrolled;
        }

        ~RafflesView()
        {
            contentScroll.Scrolled -= ContentScroll_Scrolled;
        }

        #endregion

        #region Private methods

        void ContentScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // ScrollY over _scrollingSpace can go below 0 or above 1 on bounce; the value is
            // passed as it stands.
            navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(e.ScrollY / _scrollingSpace);
        }

        #endregion
    }
}
