/*
 * Edits a user's delivery address. Setting Address copies a UserAddress into bindable text fields,
 * Preload fetches the province list from the web API into a staging field, and Load turns that
 * list into Provinces with a placeholder first row and selects the address's province. Each
 * Validate method checks one field and sets or clears the error property the view shows under it.
 * SaveAddressCommand runs all validators, sends a new UserAddress to the web API and, on success,
 * broadcasts it through MessagingCenter under "updateAddress" before going back; CanGoBack sends
 * null under the same message when leaving without saving. Address must be set and Load must have
 * run before saving or leaving, because HasUnsavedChanges reads both address and selectedProvince.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class UpdateBoxAddressViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor through DependencyService and used for the
        /// discard-changes confirmation and the save-failure message.
        /// </summary>
        readonly IDialogService dialogService;

        /// <summary>
        /// Baseline that HasUnsavedChanges compares the form against; after a successful save it is
        /// replaced by the address just sent.
        /// </summary>
        UserAddress address;
        /// <summary>
        /// Holds the fetched provinces between Preload and Load; Load copies it and then sets it
        /// back to null, so a later Load keeps the current list and selection source.
        /// </summary>
        System.Collections.Generic.IEnumerable<Province> preload;
        /// <summary>
        /// Bound province list whose first entry is a placeholder with IdProvince -1.
        /// </summary>
        ObservableCollection<Province> provinces;
        Province selectedProvince;
        string name;
        string lastName;
        string street1;
        string street2;
        string city;
        string zipCode;
        string phone;
        string notes;

        /// <summary>
        /// Error texts bound to the view; null means the field currently shows no error.
        /// </summary>
        string nameError;
        string lastNameError;
        string streetError;
        string cityError;
        string zipCodeError;
        string phoneError;
        string provinceError;

        public UpdateBoxAddressViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();

            InitializeCommands();
        }

        /// <summary>
        /// Pushes every text field through its property setter but leaves SelectedProvince alone,
        /// since provinces may not be loaded yet; Load matches the province afterwards.
        /// </summary>
        public UserAddress Address { get => address; set { address = value; SetAddressFields(); RaisePropertyChanged("Address"); } }
        /// <summary>
        /// Also notifies SelectedProvince so the view re-reads the selection against the new items.
        /// </summary>
        public ObservableCollection<Province> Provinces { get => provinces; set { provinces = value; RaisePropertyChanged("Provinces"); RaisePropertyChanged("SelectedProvince"); } }
        public Province SelectedProvince { get => selectedProvince; set { selectedProvince = value; RaisePropertyChanged("SelectedProvince"); } }
        public string Name { get => name; set { name = value; RaisePropertyChanged("Name"); } }
        public string LastName { get => lastName; set { lastName = value; RaisePropertyChanged("LastName"); } }
        public string Street1 { get => street1; set { street1 = value; RaisePropertyChanged("Street1"); } }
        public string Street2 { get => street2; set { street2 = value; RaisePropertyChanged("Street2"); } }
        public string City { get => city; set { city = value; RaisePropertyChanged("City"); } }
        public string ZipCode { get => zipCode; set { zipCode = value; RaisePropertyChanged("ZipCode"); } }
        public string Phone { get => phone; set { phone = value; RaisePropertyChanged("Phone"); } }
        public string Notes { get => notes; set { notes = value; RaisePropertyChanged("Notes"); } }

        public string NameError { get => nameError; set { nameError = value; RaisePropertyChanged("NameError"); } }
        public string LastNameError { get => lastNameError; set { lastNameError = value; RaisePropertyChanged("LastNameError"); } }
        public string StreetError { get => streetError; set { streetError = value; RaisePropertyChanged("StreetError"); } }
        public string CityError { get => cityError; set { cityError = value; RaisePropertyChanged("CityError"); } }
        public string ZipCodeError { get => zipCodeError; set { zipCodeError = value; RaisePropertyChanged("ZipCodeError"); } }
        public string PhoneError { get => phoneError; set { phoneError = value; RaisePropertyChanged("PhoneError"); } }
        public string ProvinceError { get => provinceError; set { provinceError = value; RaisePropertyChanged("ProvinceError"); } }

        public Command SaveAddressCommand { get; private set; }

        /// <summary>
        /// Writes backing fields directly, so no change notifications are raised; address,
        /// provinces and selectedProvince are kept.
        /// </summary>
        public override void ClearBindingContext()
        {
            name = null;
            lastName = null;
            street1 = null;
            street2 = null;
            city = null;
            zipCode = null;
            phone = null;
            notes = null;

            nameError = null;
            lastNameError = null;
            streetError = null;
            cityError = null;
            zipCodeError = null;
            phoneError = null;
            provinceError = null;
        }

        /// <summary>
        /// Skips the web call when provinces already holds items (the placeholder row alone
        /// counts). Otherwise the result goes into preload, and false is returned when nothing was
        /// fetched.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            if (provinces != null && provinces.Count > 0)
                return true;

            await ExecuteAndWaitForLoad(async () => preload = await WebApiProvider.GetProvincesAsync());

            return preload != null;
        }

        /// <summary>
        /// The placeholder row with IdProvince -1 is inserted after copying, so it always sits
        /// first and ValidateAddressProvince rejects it for being below 1.
        /// </summary>
        public override void Load()
        {
            if (preload != null)
            {
                provinces = new ObservableCollection<Province>(preload);
                provinces.Insert(0, new Province { Name = Strings.Strings.SelectProvince, IdProvince = -1 });
                Provinces = provinces;
                preload = null;
            }

            // Matches the stored address to a loaded province. If nothing matches,
            // SelectedProvince falls back to the placeholder row, so the user must pick a province.
            SelectedProvince = provinces.Where(province => province.IdProvince == address.IdProvince).FirstOrDefault() ?? provinces.FirstOrDefault();
        }

        /// <summary>
        /// Asks for confirmation only when HasUnsavedChanges reports a difference. Choosing OK
        /// discards the edits and sends null under "updateAddress" before allowing navigation; any
        /// other result returns false and keeps the page open. With no changes, the null message is
        /// sent and navigation is allowed at once.
        /// </summary>
        public override async Task<bool> CanGoBack()
        {
            if (HasUnsavedChanges())
            {
                var result = await dialogService.ShowExtendedDialogAsync(
                    Strings.Strings.Address,
                    Strings.Strings.ConfirmLosingChanges,
                    CommonEnums.MessageBoxButton.OKCancel,
                    Strings.Strings.LoseChangesOk,
                    "Yes", "No",
                    Strings.Strings.LoseChangesCancel
                );

                if (result == CommonEnums.MessageBoxResult.OK)
                {
                    MessagingCenter.Send(this, "updateAddress", (UserAddress)null);
                    return true;
                }

                return false;
            }

            MessagingCenter.Send(this, "updateAddress", (UserAddress)null);
            return true;
        }

        /// <summary>
        /// Whitespace-only text counts as empty. With showEmptyError false an invalid field sets no
        /// message, while a valid field still clears an earlier error.
        /// </summary>
        public bool ValidateAddressName(bool showEmptyError = true)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                if (showEmptyError)
                {
                    NameError = Strings.Strings.AddressNameIncomplete;
                }

                return false;
            }

            // Sets NameError only when a message is showing, avoiding a change notification when
            // nothing changes; the other validators follow the same pattern.
            if (!string.IsNullOrEmpty(nameError))
            {
                NameError = null;
            }

            return true;
        }

        public bool ValidateAddressLastName(bool showEmptyError = true)
        {
            if (string.IsNullOrWhiteSpace(lastName))
            {
                if (showEmptyError)
                {
                    LastNameError = Strings.Strings.AddressLastNameIncomplete;
                }

                return false;
            }

            if (!string.IsNullOrEmpty(lastNameError))
            {
                LastNameError = null;
            }

            return true;
        }

        public bool ValidateAddressStreet(bool showEmptyError = true)
        {
            if (string.IsNullOrWhiteSpace(street1))
            {
                if (showEmptyError)
                {
                    StreetError = Strings.Strings.AddressStreetIncomplete;
                }

                return false;
            }

            if (!string.IsNullOrEmpty(streetError))
            {
                StreetError = null;
            }

            return true;
        }

        public bool ValidateAddressCity(bool showEmptyError = true)
        {
            if (string.IsNullOrWhiteSpace(city))
            {
                if (showEmptyError)
                {
                    CityError = Strings.Strings.AddressCityIncomplete;
                }

                return false;
            }

            if (!string.IsNullOrEmpty(cityError))
            {
                CityError = null;
            }

            return true;
        }

        public bool ValidateAddressZipCode(bool showEmptyError = true)
        {
            // The check counts the raw text, so it must be exactly 5 characters: "28001" passes,
            // "2800" fails. Characters themselves are not checked.
            if (string.IsNullOrWhiteSpace(zipCode) || zipCode.Length != 5)
            {
                if (showEmptyError)
                {
                    ZipCodeError = Strings.Strings.AddressZipCodeIncomplete;
                }

                return false;
            }

            if (!string.IsNullOrEmpty(zipCodeError))
            {
                ZipCodeError = null;
            }

            return true;
        }

        public bool ValidateAddressPhone(bool showEmptyError = true)
        {
            // Requires at least 9 characters with no upper limit: "612345678" passes, "61234567"
            // fails.
            if (string.IsNullOrWhiteSpace(phone) || phone.Length < 9)
            {
                if (showEmptyError)
                {
                    PhoneError = Strings.Strings.AddressPhoneIncomplete;
                }

                return false;
            }

            if (!string.IsNullOrEmpty(phoneError))
            {
                PhoneError = null;
            }

            return true;
        }

        public bool ValidateAddressProvince(bool showEmptyError = true)
        {
            // Accepts ids 1 through 52 inclusive; the placeholder (-1) and any id outside that
            // range set the province error.
            if (selectedProvince.IdProvince < 1 || selectedProvince.IdProvince > 52)
            {
                if (showEmptyError)
                {
                    ProvinceError = Strings.Strings.AddressProvinceNotSelected;
                }

                return false;
            }

            if (!string.IsNullOrEmpty(provinceError))
            {
                ProvinceError = null;
            }

            return true;
        }

        void InitializeCommands()
        {
            SaveAddressCommand = new Command(async () => await SaveAddressCommandExecute());
        }

        async Task SaveAddressCommandExecute()
        {
            // Ignores a second tap while a save is already in progress.
            if (IsBusy)
                return;

            // An unchanged form just navigates back without calling the web API or running
            // validation.
            if (!HasUnsavedChanges())
            {
                await GoBack();
                return;
            }

            // Every validator is called before the combined check rather than short-circuiting, so
            // all invalid fields show their errors at the same time.
            bool nameValidated = ValidateAddressName(true);
            bool lastNameValidated = ValidateAddressLastName(true);
            bool streetValidated = ValidateAddressStreet(true);
            bool cityValidated = ValidateAddressCity(true);
            bool zipCodeValidated = ValidateAddressZipCode(true);
            bool phoneValidated = ValidateAddressPhone(true);
            bool provinceValidated = ValidateAddressProvince(true);           

            if (!(nameValidated && lastNameValidated && streetValidated && cityValidated && zipCodeValidated && phoneValidated && provinceValidated))
                return;

            IsBusy = true;

            // Required fields are trimmed here, after validation has proved they are non-empty;
            // Street2 is optional, hence the null-conditional, and Notes is passed as typed.
            var newAddress = new UserAddress
            {
                Name = name.Trim(),
                LastName = lastName.Trim(),
                Street1 = street1.Trim(),
                Street2 = street2?.Trim(),
                ZipCode = zipCode.Trim(),
                City = city.Trim(),
                IdProvince = selectedProvince.IdProvince,
                Phone = phone.Trim(),
                IdCountry = 724,
                Notes = notes
            };

            // Stays false unless the web API call reports success, so any other outcome takes the
            // error branch below.
            bool success = false;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () => success = await WebApiProvider.UpdateBoxAddressAsync(newAddress));

            if (!success)
            {
                // Cleared before the dialog so the user can correct the form and tap save again.
                IsBusy = false;

                await dialogService.ShowDialogAsync(
                    Strings.Strings.Address,
                    Strings.Strings.ChangeAddressError,
                    Strings.Strings.Understood
                );

                return;
            }

            // Becomes the new baseline, so HasUnsavedChanges reports no changes from here on;
            // listeners then receive the saved address instead of the null sent by CanGoBack.
            address = newAddress;
            MessagingCenter.Send(this, "updateAddress", newAddress);
            await GoBack();
            IsBusy = false;
        }

        /// <summary>
        /// Uses the property setters rather than the fields so each bound control is notified of
        /// its new value.
        /// </summary>
        void SetAddressFields()
        {
            Name = address.Name;
            LastName = address.LastName;
            Street1 = address.Street1;
            Street2 = address.Street2;
            City = address.City;
            ZipCode = address.ZipCode;
            Phone = address.Phone;
            Notes = address.Notes;
        }

        /// <summary>
        /// Compares strings exactly, so "Ana" against "Ana " or null against "" counts as a change.
        /// The province is compared by id only.
        /// </summary>
        bool HasUnsavedChanges()
        {
            bool hasChanges = false;

            if (address.Name != name || address.LastName != lastName ||
                address.Street1 != street1 || address.Street2 != street2 ||
                address.IdProvince != selectedProvince.IdProvince ||
                address.City != city || address.ZipCode != zipCode ||
                address.Phone != phone || address.Notes != notes)
            {
                hasChanges = true;
            }

            return hasChanges;
        }
    }
}
