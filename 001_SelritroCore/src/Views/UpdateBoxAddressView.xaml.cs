/*
 * Sets up an address-editing page so that each named field checks itself through the view model
 * when it loses focus, forwarding one validation call per field. Six text fields get a keyboard
 * built from all keyboard flags. Street2 and remarks get that keyboard but no focus handler, so
 * they are not checked here.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class UpdateBoxAddressView : ContentPageBase<UpdateBoxAddressViewModel>
    {
        public UpdateBoxAddressView(IViewModel vm) : base(vm)
        {
            // Must run first, because the named controls used below are only assigned by this
            // call.
            InitializeComponent();

            // KeyboardFlags.All turns on capitalization, spell checking and suggestions together.
            // Zip code, phone and province keep their default keyboards.
            name.Keyboard = Keyboard.Create(KeyboardFlags.All);
            lastName.Keyboard = Keyboard.Create(KeyboardFlags.All);
            street1.Keyboard = Keyboard.Create(KeyboardFlags.All);
            street2.Keyboard = Keyboard.Create(KeyboardFlags.All);
            city.Keyboard = Keyboard.Create(KeyboardFlags.All);
            remarks.Keyboard = Keyboard.Create(KeyboardFlags.All);
            // Each handler calls only its matching view-model method with false, so the checks and
            // any error state live in the view model.
            name.Unfocused += Name_Unfocused;
            lastName.Unfocused += LastName_Unfocused;
            street1.Unfocused += Street1_Unfocused;
            city.Unfocused += City_Unfocused;
            zipCode.Unfocused += ZipCode_Unfocused;
            phone.Unfocused += Phone_Unfocused;
            province.Unfocused += Province_Unfocused;
        }

        private void Name_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressName(false);
        }

        private void LastName_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressLastName(false);
        }

        private void Street1_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressStreet(false);
        }

        private void City_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressCity(false);
        }

        private void ZipCode_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressZipCode(false);
        }

        private void Phone_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressPhone(false);
        }

        private void Province_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateAddressProvince(false);
        }
    }
}
