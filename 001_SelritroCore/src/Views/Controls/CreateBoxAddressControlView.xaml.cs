/*
 * Sets up the address entry fields of the box-creation form, bound to the CreateBoxViewModel taken
 * from ViewModelLocator. It picks a keyboard for each field and validates a field through the view
 * model each time that field loses focus.
 */
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class CreateBoxAddressControlView : Grid
    {
        /// <summary>
        /// Re-reads and casts BindingContext on every access, so it throws if the context is ever
        /// set to another type.
        /// </summary>
        private CreateBoxViewModel ViewModel => (CreateBoxViewModel) BindingContext;

        public CreateBoxAddressControlView()
        {
            // The context is assigned before InitializeComponent, so the XAML bindings attach to
            // this view model as they are created.
            BindingContext = ViewModelLocator.Instance.CreateBoxViewModel;

            InitializeComponent();

            // KeyboardFlags.All turns on capitalization, spellcheck and suggestions for free-text
            // fields.
            name.Keyboard = Keyboard.Create(KeyboardFlags.All);
            lastName.Keyboard = Keyboard.Create(KeyboardFlags.All);
            street1.Keyboard = Keyboard.Create(KeyboardFlags.All);
            street2.Keyboard = Keyboard.Create(KeyboardFlags.All);
            city.Keyboard = Keyboard.Create(KeyboardFlags.All);
            zipCode.Keyboard = Keyboard.Create(KeyboardFlags.All);
            remarks.Keyboard = Keyboard.Create(KeyboardFlags.All);

            phone.Keyboard = Keyboard.Telephone;

            // street2 and remarks get no handler, so they are not validated on focus loss.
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
