/*
 * Shows two overlays on a settings page, an options menu and a panel for changing a series' state,
 * and lets the view model decide when each appears. The page listens to the view model's
 * PropertyChanged from OnAttached until OnDetached. The first change of ShowDialogMenu or
 * ShowStatusMenu builds the matching overlay and adds it to contentGrid. Every later change only
 * copies the flag onto it. Choices made in either overlay go back through view-model commands.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBoxSettingsView : ContentPageBase<MyBoxSettingsViewModel>
    {
        /// <summary>
        /// Stays null until the first ShowDialogMenu notification, then is reused.
        /// </summary>
        FloatingMenuView menu;
        SeriesStateChangeView seriesStatusMenu;

		public MyBoxSettingsView (IViewModel vm) : base (vm)
		{
			InitializeComponent ();
		}

        protected override void OnAttached()
        {
            // Paired with the removal in OnDetached; attaching twice without detaching would run
            // each build twice per change.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDetached()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared as string literals, so renaming either view-model property
            // silently stops the overlays from updating.
            if (e.PropertyName == "ShowDialogMenu")
                BuildDialogMenu();
            else if (e.PropertyName == "ShowStatusMenu")
                BuildStatusMenu();
        }

        private void BuildDialogMenu()
        {
            // Built only on the first call; later calls skip straight to the ShowMenu assignment.
            if (menu == null)
            {
                var menuOptions = new List<MenuOption>();
                var cancelSerieOption = new MenuOption
                {
                    Icon = "mopt_delete.png",
                    Name = "CancelBox",
                    Caption = Strings.Strings.CancelBox
                };

                menuOptions.Add(cancelSerieOption);

				var termsOfUseOption = new MenuOption
				{
					Icon = "legal_terms.png",
					Name = "TermsOfUse",
					Caption = Strings.Strings.TermsOfUse
				};

                menuOptions.Add(termsOfUseOption);

                menu = new FloatingMenuView
                {
                    Items = menuOptions,
                    SelectedOptionCommand = ViewModel.OptionSelectedCommand
                };

                // Spanning rows 0 and 1 lets the overlay cover both grid rows.
                Grid.SetRow(menu, 0);
                Grid.SetRowSpan(menu, 2);

                // Added after the existing children, so it draws above them.
                contentGrid.Children.Add(menu);
            }

            // Also runs on the call that created the menu, so its state always matches
            // ShowDialogMenu.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }

        private void BuildStatusMenu()
        {
            // Same lazy, build-once pattern as the dialog menu.
            if (seriesStatusMenu == null)
            {
                seriesStatusMenu = new SeriesStateChangeView
                {
					PlayIcon = "box_activate_series_xxl.png",
                    PlayTitle = Strings.Strings.ActivateCollection,
                    PlayDescription = Strings.Strings.ActivateCollectionDescription,
                    PlayCommand = ViewModel.ActivateEditionCommand,

					PauseIcon = "box_pause_series_xxl.png",
					PauseTitle = Strings.Strings.PauseCollection,
					PauseDescription = Strings.Strings.PauseCollectionDescription,
					PauseCommand = ViewModel.PauseEditionCommand,

					StopIcon = "box_stop_series_xxl.png",
					StopTitle = Strings.Strings.RemoveCollection,
					StopDescription = Strings.Strings.RemoveCollectionDescription,
					StopCommand = ViewModel.RemoveEditionCommand,
                    CloseCommand = ViewModel.CloseStatusMenuCommand
                };

                Grid.SetRow(seriesStatusMenu, 0);
                Grid.SetRowSpan(seriesStatusMenu, 2);

                contentGrid.Children.Add(seriesStatusMenu);
            }

            // Copies ShowStatusMenu on every notification, including the first.
            seriesStatusMenu.ShowView = ViewModel.ShowStatusMenu;
        }
    }
}
