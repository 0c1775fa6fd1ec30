/*
 * Fills a promotional popup for one paid feature. Initialize stores the message kind, and
 * SetMessage copies the matching colour, header image, texts and optional more-info link into
 * properties the view binds to. The popup offers three actions: open the subscription page
 * modally, open the more-info link in the system browser, or close the popup. ClearBindingContext
 * puts every display value back to its empty default, so a later Initialize starts from blank
 * values.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ProPopupViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Set only through Initialize, because ProMessage has no setter; Initialize is the one way
        /// to change which popup is shown.
        /// </summary>
        CommonEnums.ProPopupMessage proMessage;
        Color backgroundTone;
        /// <summary>
        /// moreInfoUrl has no property. SetMessage writes it only for the reading list message, and
        /// MoreInfoCommandExecute reads it.
        /// </summary>
        string headerImage, contentTitle, content, cancelText, moreInfoUrl;
        bool showMoreInfo;
        #endregion

        #region Properties
        /// <summary>
        /// None of these setters raises a change notification, so the values a view picks up are
        /// the ones present when it reads them.
        /// </summary>
        public Color BackgroundTone {
            get { return this.backgroundTone; }
            private set { this.backgroundTone = value; }
        }
        public string HeaderImage {
            get { return this.headerImage; }
            private set { this.headerImage = value; }
        }
        public string ContentTitle {
            get { return this.contentTitle; }
            private set { this.contentTitle = value; }
        }
        public string Content {
            get { return this.content; }
            private set { this.content = value; }
        }
        public string CancelText {
            get { return this.cancelText; }
            private set { this.cancelText = value; }
        }
        public bool ShowMoreInfo {
            get { return this.showMoreInfo; }
            private set { this.showMoreInfo = value; }
        }
        public CommonEnums.ProPopupMessage ProMessage {
            get { return this.proMessage; }
        }
        /// <summary>
        /// True only for the filters message, whose header is a .json file rather than a .png
        /// image.
        /// </summary>
        public bool IsAnimation { get; private set; }
        #endregion

        #region Commands
        public Command NavigateToSubscribeCommand { get; private set; }
        public Command MoreInfoCommand { get; private set; }
        public Command CloseCommand { get; private set; }
        #endregion

        #region Constructor
        public ProPopupViewModel() {
            backgroundTone = Color.Transparent;
            contentTitle = string.Empty;
            content = string.Empty;
            cancelText = string.Empty;
            moreInfoUrl = string.Empty;

            InitializeCommands();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Restores the constructor's defaults and also turns IsAnimation off, since SetMessage
        /// only ever sets it to true. proMessage keeps its last value.
        /// </summary>
        public override void ClearBindingContext() {
            BackgroundTone = Color.Transparent;
            HeaderImage = null;
            ShowMoreInfo = false;
            ContentTitle = string.Empty;
            Content = string.Empty;
            CancelText = string.Empty;
            moreInfoUrl = string.Empty;
            IsAnimation = false;
        }

        public void Initialize(CommonEnums.ProPopupMessage message) {
            proMessage = message;
            SetMessage();
        }

        void InitializeCommands() {
            NavigateToSubscribeCommand = new Command(async () => await NavigateToSubscribeCommandExecute());
            MoreInfoCommand = new Command(async () => await MoreInfoCommandExecute());
            CloseCommand = new Command(async () => await CloseCommandExecute());
        }

        async Task NavigateToSubscribeCommandExecute() {
            // IsBusy stops a second tap from pushing another subscription page while the first
            // push is pending.
            if (IsBusy)
                return;
            IsBusy = true;
            await NavigationService.PushModalAsync<SubscriptionViewModel>();
            IsBusy = false;
        }

        async Task MoreInfoCommandExecute() {
            // Only the reading list message sets a link, so for every other message this command
            // does nothing.
            if (IsBusy || string.IsNullOrEmpty(moreInfoUrl))
                return;
            IsBusy = true;

            // The target is built by CommonFunctions.AutoLoginToSelritro from the stored link and
            // CommonSettings.LoginData. That result, not moreInfoUrl itself, is what gets opened.
            string autoLoginUrl = CommonFunctions.AutoLoginToSelritro(moreInfoUrl, CommonSettings.LoginData);

            // The finally block clears IsBusy even if the browser launch throws, so a failed
            // launch does not make later taps return early.
            try {
                await Browser.OpenAsync(autoLoginUrl, new BrowserLaunchOptions {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = ColorHelper.Theme("NavBarBackground"),
                    PreferredControlColor = ColorHelper.Theme("NavBarTitleDark")
                });
            } finally {
                IsBusy = false;
            }
        }

        async Task CloseCommandExecute() {
            await NavigationService.PopPopupAsync();
        }

        void SetMessage() {
            // A message value not listed leaves every property as it was; after
            // ClearBindingContext, that means a blank popup.
            switch (ProMessage) {
                // This is the only case with ShowMoreInfo true and a moreInfoUrl, so
                // MoreInfoCommand only acts for it.
                case CommonEnums.ProPopupMessage.ReadingList:
                    // Tones are looked up in the application resources by key and cast to Color,
                    // so each key must hold a Color or the cast throws.
                    BackgroundTone = (Color)Application.Current.Resources["ProReadingListPopupAd"];
                    HeaderImage = "pro_ad_to_read.png";
                    ShowMoreInfo = true;
                    ContentTitle = Strings.Strings.ProPopupReadingListTitle;
                    Content = Strings.Strings.ProPopupReadingList;
                    CancelText = Strings.Strings.NoThanks;
                    moreInfoUrl = CommonSettings.SELRITRO_WEB_ABOUT_READING_LIST;
                    break;
                case CommonEnums.ProPopupMessage.AddAllComics:
                    BackgroundTone = (Color)Application.Current.Resources["ProAddAllPopupAd"];
                    HeaderImage = "pro_ad_add_all_2.png";
                    ShowMoreInfo = false;
                    ContentTitle = Strings.Strings.ProFeatureFoundTitle;
                    CancelText = Strings.Strings.NoThanks;
                    Content = Strings.Strings.ProFeatureAddAllText;
                    break;
                case CommonEnums.ProPopupMessage.MarkRead:
                    BackgroundTone = (Color)Application.Current.Resources["ProMarkReadPopupAd"];
                    HeaderImage = "pro_ad_to_read_2.png";
                    ShowMoreInfo = false;
                    ContentTitle = Strings.Strings.ProPopupMarkReadTitle;
                    CancelText = Strings.Strings.NotNow;
                    Content = Strings.Strings.ProPopupMarkRead;
                    break;
                case CommonEnums.ProPopupMessage.AddEntireCollections:
                    BackgroundTone = (Color)Application.Current.Resources["ProAddEntireCollectionsPopupAd"];
                    HeaderImage = "pro_ad_add_all_2.png";
                    ShowMoreInfo = false;
                    ContentTitle = Strings.Strings.ProPopupAddEntireCollectionsTitle;
                    CancelText = Strings.Strings.NotNow;
                    Content = Strings.Strings.ProPopupAddEntireCollections;
                    break;
                case CommonEnums.ProPopupMessage.MyCollectionStatistics:
                    BackgroundTone = (Color)Application.Current.Resources["ProMyCollectionStatisticsPopupAd"];
                    HeaderImage = "pro_ad_stats.png";
                    ShowMoreInfo = false;
                    ContentTitle = Strings.Strings.ProPopupMyCollectionStatisticsTitle;
                    CancelText = Strings.Strings.NoThanks;
                    Content = Strings.Strings.ProPopupMyCollectionStatistics;
                    break;
                case CommonEnums.ProPopupMessage.MyCollectionFilters:
                    // Unlike the other cases, the tone here comes from the theme helper rather
                    // than a fixed application resource key.
                    BackgroundTone = ColorHelper.Theme("Primary");
                    HeaderImage = "pro_comicteca_filters.json";
                    // Only ClearBindingContext sets IsAnimation back to false; the other cases
                    // leave it untouched.
                    IsAnimation = true;
                    ShowMoreInfo = false;
                    ContentTitle = Strings.Strings.ProPopupMyCollectionFiltersTitle;
                    CancelText = Strings.Strings.NoThanks;
                    Content = Strings.Strings.ProPopupMyCollectionFilters;
                    break;
            }
        }
        #endregion
    }
}
