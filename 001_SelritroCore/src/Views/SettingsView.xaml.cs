/*
 * Builds the settings page in code: a bound navigation bar, three sections that show or hide by
 * CurrentSection, and a busy overlay.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class SettingsView : ContentPageBase<SettingsViewModel>
    {
        SettingsView contentPage;
        Grid contentGrid;
        CustomNavBar navBar;
        StackLayout mainSettings;
        SettingsButtonView deleteAccount;

		public SettingsView(IViewModel vm) : base(vm)
		{
			// Must run first, because it sets the background and assigns deleteAccount.
			InitializeComponent();

			// Replaces the dark background set during InitializeComponent.
			if (ViewModel.CurrentSection == CommonEnums.SettingsSection.Privacy)
			{
				BackgroundColor = (Color)Application.Current.Resources["PageBackgroundLight"];
			}

			// The delete row is visible only on iOS.
			deleteAccount.IsVisible = Device.RuntimePlatform == Device.iOS;
		}

        private void InitializeComponent()
        {
            object Resource(string key) => Application.Current.Resources[key];
            string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
            Binding PageBinding(string path, BindingMode mode = BindingMode.Default) => new Binding(path, mode, source: this);

            StackLayout SectionLayout(string sectionIndex)
            {
                var layout = new StackLayout { Spacing = 0 };
                layout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentSection", converter: (IValueConverter)Resource("SettingsSectionToBooleanConverter"), converterParameter: sectionIndex));
                return layout;
            }

            SettingsSectionView SectionTitle(string titleKey)
            {
                return new SettingsSectionView { Title = Translate(titleKey) };
            }

            SettingsSwitchView SwitchRow(string titleKey, string settingPath)
            {
                var view = new SettingsSwitchView { Title = Translate(titleKey) };
                view.SetBinding(SettingsSwitchView.OnProperty, PageBinding("BindingContext.UserState.Settings." + settingPath, BindingMode.TwoWay));
                return view;
            }

            SettingsButtonView ButtonRow(string titleKey, string commandPath)
            {
                var view = new SettingsButtonView { Title = Translate(titleKey) };
                view.SetBinding(SettingsButtonView.CommandProperty, PageBinding("BindingContext." + commandPath));
                return view;
            }

            BackgroundColor = (Color)Resource("PageBackgroundDark");

            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var navRow = new RowDefinition();
            navRow.SetBinding(RowDefinition.HeightProperty, PageBinding("BindingContext.NavigationHeight"));
            grid.RowDefinitions.Add(navRow);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var bar = new CustomNavBar();
            Grid.SetRow(bar, 0);
            bar.SetBinding(CustomNavBar.TitleProperty, PageBinding("BindingContext.NavBarTitle"));
            bar.SetBinding(CustomNavBar.NavigationCommandProperty, PageBinding("BindingContext.GoBackCommand"));
            grid.Children.Add(bar);

            var scroll = new ScrollView();
            Grid.SetRow(scroll, 1);
            var sections = new StackLayout();

            var main = SectionLayout("0");
            main.Children.Add(SectionTitle("Settings_Notifications"));
            main.Children.Add(SwitchRow("Settings_MyNews", "PushMyNews"));
            main.Children.Add(SwitchRow("Settings_NewFollower", "PushNewFollower"));
            main.Children.Add(SwitchRow("Settings_NewComment", "PushNewComment"));

            main.Children.Add(SectionTitle("Settings_Account"));
            var editAccount = ButtonRow("Settings_EditMyAccount", "NavigationCommand");
            editAccount.CommandParameter = 1;
            main.Children.Add(editAccount);
            main.Children.Add(ButtonRow("Settings_BlockedUsers", "ManageBlockedUsersCommand"));
            main.Children.Add(ButtonRow("Settings_RestoreSubscription", "RestoreSubscriptionCommand"));

            main.Children.Add(SectionTitle("Settings_Help"));
            var helpCenter = ButtonRow("Settings_HelpCenter", "OpenUrlCommand");
            helpCenter.CommandParameter = CommonSettings.SELRITRO_WEB_HELP;
            main.Children.Add(helpCenter);
            var report = ButtonRow("Settings_Report", "OpenUrlCommand");
            report.CommandParameter = CommonSettings.SELRITRO_WEB_REPORT;
            main.Children.Add(report);

            main.Children.Add(SectionTitle("Settings_General"));
            var termsOfUse = ButtonRow("Settings_TermsOfUse", "OpenUrlCommand");
            termsOfUse.CommandParameter = CommonSettings.SELRITRO_WEB_TERMSOFUSE;
            main.Children.Add(termsOfUse);
            var privacyPolicy = ButtonRow("Settings_PrivacyPolicy", "OpenUrlCommand");
            privacyPolicy.CommandParameter = CommonSettings.SELRITRO_WEB_PRIVACY;
            main.Children.Add(privacyPolicy);

            var version = new SettingsButtonView { Margin = new Thickness(0, 0, 0, 16) };
            version.SetBinding(SettingsButtonView.TitleProperty, PageBinding("BindingContext.AppVersion"));
            version.SetBinding(SettingsButtonView.CommandProperty, PageBinding("BindingContext.NavigateToAppVersionCommand"));
            main.Children.Add(version);

            main.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = (Color)Resource("SettingsSeparator") });

            var signOut = ButtonRow("Settings_Signout", "SingOutCommand");
            signOut.TitleColor = (Color)Resource("ButtonRed");
            main.Children.Add(signOut);

            main.Children.Add(new BoxView { HeightRequest = 30 });
            sections.Children.Add(main);

            var account = SectionLayout("1");
            var manageAccount = ButtonRow("Settings_ManageAccount", "OpenUrlCommand");
            manageAccount.Margin = new Thickness(0, 16, 0, 0);
            manageAccount.CommandParameter = CommonSettings.SELRITRO_WEB_USER_ACCOUNT;
            account.Children.Add(manageAccount);
            var privacy = ButtonRow("Settings_Privacy", "NavigationCommand");
            privacy.CommandParameter = 2;
            account.Children.Add(privacy);
            var delete = ButtonRow("DeleteAccount", "DeleteAccountCommand");
            delete.Margin = new Thickness(0, 16, 0, 0);
            account.Children.Add(delete);
            sections.Children.Add(account);

            var privacySection = SectionLayout("2");
            var privateAccount = SwitchRow("Settings_PrivateAccount", "PrivacyPrivateProfile");
            privateAccount.Detail = Translate("Settings_PrivateAccountDetail");
            privacySection.Children.Add(privateAccount);
            sections.Children.Add(privacySection);

            scroll.Content = sections;
            grid.Children.Add(scroll);

            var overlay = new BoxView { BackgroundColor = Color.Black, Opacity = 0.6 };
            Grid.SetRow(overlay, 0);
            Grid.SetRowSpan(overlay, 2);
            overlay.SetBinding(VisualElement.IsVisibleProperty, PageBinding("BindingContext.IsBusy"));
            grid.Children.Add(overlay);

            var loader = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = (double)Resource("LoaderSize"),
                Color = Color.White
            };
            Grid.SetRow(loader, 0);
            Grid.SetRowSpan(loader, 2);
            loader.SetBinding(ActivityIndicator.IsRunningProperty, PageBinding("BindingContext.IsBusy"));
            grid.Children.Add(loader);

            contentPage = this;
            contentGrid = grid;
            navBar = bar;
            mainSettings = main;
            deleteAccount = delete;

            Content = grid;
        }
	}
}
