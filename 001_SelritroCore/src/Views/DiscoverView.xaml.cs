/*
 * Builds the discover page in code around the XAML layout. It puts a header above the list, draws
 * a nav bar with a centred logo and a round avatar, adds a version-news overlay, and adds an ad
 * row for users who are not unlimited. After the view model's first load, it installs a
 * DiscoverTemplateSelector holding seven item templates and binds ViewModel.Groups as the list's
 * items. A PropertyChanged handler, added in the constructor and removed in the finalizer, rebinds
 * the list when Groups changes and adds or hides the ad row when CurrentUserLogged changes.
 */
using System;
using System.ComponentModel;
using Selritro.Core.Common;
using Selritro.Core.Converters;
using Selritro.Core.DataTemplateSelectors;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class DiscoverView : ContentPageBase<DiscoverViewModel>
    {
        /// <summary>
        /// These templates stay null until the first non-refresh load, when
        /// InitializeTemplateSelector creates them once and passes them to the selector.
        /// </summary>
        DataTemplate bannerTemplate;
        DataTemplate boxTemplate;
        DataTemplate defaultTemplate;
        DataTemplate highlightTemplate;
        DataTemplate readingListTemplate;
        DataTemplate verifyEmailTemplate;
        DataTemplate emptyTemplate;

        /// <summary>
        /// The overlay spans every row of contentGrid, so its span must be widened whenever a row
        /// is added.
        /// </summary>
        VersionNewsView versionNews;
        /// <summary>
        /// The ad stays null until InitializeAd runs, and UpdateAdVview uses that to tell whether
        /// the ad row exists yet.
        /// </summary>
        AdZoneView adView;

        public DiscoverView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            mainContent.Children.Insert(0, new DiscoverHeaderView(ViewModel));

            // The bottom padding is at least 50 and grows to the bottom safe area when that is
            // larger: a safe space of 34 gives 50, and 83 gives 83.
            discoverList.Padding = new Thickness(0, 0, 0, Math.Max(50, CommonSettings.BottomSafeSpace));
            BuildCustomNavBar();
            // The ad row must exist before ShowVersionNews runs, so the overlay's row span counts
            // it.
            if (!this.ViewModel.CurrentUserLogged.IsUnlimited)
            {
                InitializeAd();
            }
            ShowVersionNews();
            ViewModel.PropertyChanged += Vm_PropertyChanged;
        }

        ~DiscoverView()
        {
            ViewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        protected override void OnViewModelLoaded(bool isRefresh)
        {
            // On refresh the selector and items source are already in place, and later Groups
            // replacements arrive through Vm_PropertyChanged instead.
            if (!isRefresh)
            {
                // The selector is installed before the items source, so the first children are
                // built from the selector's templates.
                InitializeTemplateSelector();
                BindableLayout.SetItemsSource(discoverList, ViewModel.Groups);
            }
            base.OnViewModelLoaded(isRefresh);
        }

        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DiscoverViewModel.CurrentUserLogged))
            {
                // A change of user can switch between the paid and ad-supported layout.
                UpdateAdVview();
            }

            if (e.PropertyName == nameof(DiscoverViewModel.Groups))
            {
                // Rebinding is needed when the Groups instance itself is replaced, not just
                // changed.
                BindableLayout.SetItemsSource(discoverList, ViewModel.Groups);
            }
        }

        void BuildCustomNavBar()
        {
            var headerIcon = new Image
            {
                Source = "logo_small.png",
                WidthRequest = 108,
                HeightRequest = 17,
                Margin = new Thickness(0, CommonSettings.TopSafeSpace, 0, 0)
            };
            // With PositionProportional, x and y of .5 centre the logo, while width and height
            // stay absolute. The height adds the top safe space to match the top margin, so the
            // logo sits below the status area.
            AbsoluteLayout.SetLayoutBounds(headerIcon, new Rectangle(.5, .5, headerIcon.WidthRequest, headerIcon.HeightRequest + CommonSettings.TopSafeSpace));
            AbsoluteLayout.SetLayoutFlags(headerIcon, AbsoluteLayoutFlags.PositionProportional);
            navBar.Children.Add(headerIcon);

            // The container is 2 larger than the photo and has 1 unit of padding, so its
            // CoverBorderGrey background shows as a ring: a photo of 30 gives a container of 32.
            var photoSize = Device.RuntimePlatform == "Android" ? 36 : 30;
            var userImage = new Image
            {
                HeightRequest = photoSize,
                WidthRequest = photoSize,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };
            userImage.Effects.Add(new CircleEffect());
            // The binding's source is the BindingContext as it is when the bar is built.
            userImage.SetBinding(Image.SourceProperty, new Binding("CurrentUserLogged.Avatar", converter: new ImageStringToUrlConverter(), converterParameter: 3, source: BindingContext));

            var userCVcontainer = new ContentView
            {
                HeightRequest = photoSize + 2,
                WidthRequest = photoSize + 2,
                Margin = new Thickness(0, CommonSettings.TopSafeSpace, 14, 0),
                Padding = new Thickness(1),
                BackgroundColor = (Color)Application.Current.Resources["CoverBorderGrey"],
                Content = userImage
            };
            userCVcontainer.Effects.Add(new CircleEffect());
            // The user id passed to the profile command is read once here, when the bar is built.
            userCVcontainer.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToUserProfileCommand, CommandParameter = ViewModel.CurrentUserLogged.Id });
            // x of 1 pins the avatar to the right edge, and the width adds 14 to cover the
            // container's right margin.
            AbsoluteLayout.SetLayoutBounds(userCVcontainer, new Rectangle(1, .5, userCVcontainer.WidthRequest + 14, userCVcontainer.HeightRequest + CommonSettings.TopSafeSpace));
            AbsoluteLayout.SetLayoutFlags(userCVcontainer, AbsoluteLayoutFlags.PositionProportional);
            navBar.Children.Add(userCVcontainer);
        }

        void InitializeTemplateSelector()
        {
            // Each DataTemplate factory runs once per generated item, so every item gets its own
            // view wired to the shared view model commands.
            bannerTemplate = new DataTemplate(() =>
            {
                var bannerView = new CustomBannerView
                {
                    ActionCommand = ViewModel.BannerTopCommand
                };

                return bannerView;
            });

            boxTemplate = new DataTemplate(() =>
            {
                var boxView = new BoxWidgetView
                {
                    ActionCommand = ViewModel.SeeMyBoxCommand
                };

                return boxView;
            });

            defaultTemplate = new DataTemplate(() =>
            {
                var itemsView = new HorizontalComicListView
                {
                    SeeMoreCommand = ViewModel.SeeMoreCommand,
                    ItemTapCommand = ViewModel.ItemSelectedCommand
                };
                return itemsView;
            });

            highlightTemplate = new DataTemplate(() =>
            {
                var highlightsView = new HorizontalComicHighlightListView
                {
                    SeeMoreCommand = ViewModel.SeeMoreCommand,
                    ItemTapCommand = ViewModel.ItemSelectedCommand
                };

                return highlightsView;
            });

            readingListTemplate = new DataTemplate(() =>
            {
                var readingListView = new DiscoverReadingListViewCell();
                // The reading list animates only while the view model is not busy.
                readingListView.SetBinding(DiscoverReadingListViewCell.AnimateProperty, new Binding("IsBusy", converter: new InvertBoolConverter(), source: BindingContext));
                readingListView.SetBinding(DiscoverReadingListViewCell.NavigateToReadingListCommandProperty, new Binding(nameof(DiscoverViewModel.NavigateToReadingListCommand), source: BindingContext));
                readingListView.SetBinding(DiscoverReadingListViewCell.ItemTapCommandProperty, new Binding(nameof(DiscoverViewModel.MarkReadCommand), source: BindingContext));
                readingListView.SetBinding(DiscoverReadingListViewCell.CoverTapCommandProperty, new Binding(nameof(DiscoverViewModel.ItemSelectedCommand), source: BindingContext));
                return readingListView;
            });

            // The verify-email cell's visibility, hide flag and both commands are bound, not
            // assigned, so they follow later changes in the view model.
            verifyEmailTemplate = new DataTemplate(() =>
            {
                var verifyEmailViewCell = new VerifyEmailViewCell();
                verifyEmailViewCell.SetBinding(VerifyEmailViewCell.IsVisibleProperty, new Binding(nameof(DiscoverViewModel.IsVerifyMailVisible), source: BindingContext));
                verifyEmailViewCell.SetBinding(VerifyEmailViewCell.CanHideProperty, new Binding(nameof(DiscoverViewModel.HideVerifyMail), source: BindingContext));
                verifyEmailViewCell.SetBinding(VerifyEmailViewCell.SendVerificationEmailCommandProperty, new Binding(nameof(DiscoverViewModel.SendVerificationMailCommand), source: BindingContext));
                verifyEmailViewCell.SetBinding(VerifyEmailViewCell.ChangeMailCommandProperty, new Binding(nameof(DiscoverViewModel.ChangeMailCommand), source: BindingContext));

                return verifyEmailViewCell;
            });

            emptyTemplate = new DataTemplate(() => 
            {
                var emptyView = new HorizontalListEmptyView
                {
                    SeeMoreCommand = ViewModel.SeeMoreCommand
                };

                return emptyView;
            });

            // The selector decides which of these seven templates each group in the list receives.
            BindableLayout.SetItemTemplateSelector(discoverList, new DiscoverTemplateSelector
            {
                BannerTemplate = bannerTemplate,
                BoxTemplate = boxTemplate,
                DefaultTemplate = defaultTemplate,
                HighlightTemplate = highlightTemplate,
                ReadingListTemplate = readingListTemplate,
                VerifyEmailTemplate = verifyEmailTemplate,
                EmptyTemplate = emptyTemplate
            });
        }

        void ShowVersionNews()
        {
            versionNews = new VersionNewsView();
            versionNews.SetBinding(VersionNewsView.ShowNewsProperty, new Binding(nameof(DiscoverViewModel.ShowVersionNews), source: BindingContext));
            Grid.SetRow(versionNews, 0);
            // The span equals the row count at this moment, so it covers the ad row only if
            // InitializeAd ran first.
            Grid.SetRowSpan(versionNews, contentGrid.RowDefinitions.Count);
            contentGrid.Children.Add(versionNews);
        }

        void InitializeAd()
        {
            // An auto-height row is added for the ad, which is then placed at row index 2.
            contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            adView = new AdZoneView() { ShowAd = true, BackgroundColor = (Color)Application.Current.Resources["AdZoneBg"] };
            Grid.SetRow(adView, 2);
            contentGrid.Children.Add(adView);
        }

        void UpdateAdVview()
        {
            // An ad that already exists is only hidden, not removed from the grid.
            if (ViewModel.CurrentUserLogged.IsUnlimited)
            {
                if (adView != null && adView.IsVisible)
                {
                    adView.IsVisible = false;
                }
            }
            else
            {
                // A user who loses unlimited status gets the ad row created the first time it is
                // needed.
                if (adView == null)
                {
                    InitializeAd();
                    // The overlay was sized before this row existed, so its span is widened to
                    // include the new row.
                    Grid.SetRowSpan(versionNews, contentGrid.RowDefinitions.Count);
                }
            }
        }
    }
}
