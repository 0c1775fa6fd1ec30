/*
 * Backs a modal page whose upload button follows the view model. The button's background color
 * depends on whether a preview exists, and its label depends on edition mode; both are set in the
 * constructor and refreshed from PropertyChanged. A change to ShowDialogMenu builds a two-option
 * floating menu once, lays it over the content grid and then toggles its visibility. The menu
 * sends each chosen option to the view model's OptionSelectedCommand.
 */
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadPhotoView : ContentPageBase<UploadPhotoViewModel>
    {

        private FloatingMenuView menu;

        public UploadPhotoView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // A null preview picks the Separator resource color, and any preview picks
            // TagBackground.
            uploadButton.BackgroundColor = (Color)Application.Current.Resources[this.ViewModel.Preview == null ? "Separator" : "TagBackground"];

            uploadButton.Text = ViewModel.EditionMode ? Strings.Strings.ToUpdateUPPERCASE : Strings.Strings.UploadUPPERCASE;


            // Subscribienonos al viewModel
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

        }


        ~UploadPhotoView()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are matched as literal strings, so renaming a view model property
            // silently stops the matching refresh.
            if (e.PropertyName == "Preview")
            {
                uploadButton.BackgroundColor = (Color)Application.Current.Resources[ViewModel.Preview == null ? "Separator" : "TagBackground"];
            }
            else if (e.PropertyName == "IsEditionMode")
            {
                uploadButton.Text = ViewModel.EditionMode ? Strings.Strings.ToUpdateUPPERCASE : Strings.Strings.UploadUPPERCASE;

            }
            else if(e.PropertyName == "ShowDialogMenu")
            {
                ShowMenu();
            }

        }

        private void ShowMenu()
        {
            // The menu is created on the first request and kept, so later calls only change its
            // visibility.
            if(menu is null)
            {
                var listOptions = new List<MenuOption>();

                var option = new MenuOption()
                {
                    Name = "TakePhoto",
                    Caption = Strings.Strings.TakePhoto,
                    Icon = "mopt_photo_camera.png",
                };
                listOptions.Add(option);

                option = new MenuOption()
                {
                    Name = "ChoosePhoto",
                    Caption = Strings.Strings.ChooseFromGallery,
                    Icon = "mopt_photo_galery.png",
                };
                listOptions.Add(option);

                menu = new FloatingMenuView()
                {
                    Items = listOptions,
                    SelectedOptionCommand = ViewModel.OptionSelectedCommand
                };

                // Spanning rows 0 and 1 lays the menu over the first two rows of contentGrid.
                Grid.SetRow(menu, 0);
                Grid.SetRowSpan(menu, 2);
                contentGrid.Children.Add(menu);
            }

            // This runs on every ShowDialogMenu change, so a false value hides the menu without
            // removing it from the grid.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }
    }
}
