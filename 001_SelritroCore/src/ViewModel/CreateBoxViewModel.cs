/*
 * Drives a multi-step flow for setting up a box: landing, collections, address, shipping and
 * payment. NextStepCommand switches on the current step; each step validates its own fields, saves
 * them through WebApiProvider and, on success, asks the shared MyBoxViewModel to move to the next
 * step. IsSilentlyBusy blocks overlapping work. The cover loader on MyBoxViewModel is turned on by
 * ShowMyBoxCoverLoader and turned off when a step ends, except after payment, where the payment
 * response path hides it. Payment tokenizes the card through the card service and may need a bank
 * authentication modal, whose answer comes back on the "scaresponse" MessagingCenter message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;

using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Members such as IsSilentlyBusy, IsBusy, MyBox, WebApiProvider, NavigationService, OpenUrl
    /// and ExecuteInternetBoundWithoutIsBusyAsync are not declared here, so they are inherited.
    /// Much of the visible state, such as the cover loader, the dialog menu and the step change,
    /// lives on ViewModelLocator.Instance.MyBoxViewModel rather than on this class.
    /// </summary>
    public class CreateBoxViewModel : BoxViewModelBase
    {
        #region Members
        /// <summary>
        /// The four services are resolved once through DependencyService in the constructor and
        /// never reassigned.
        /// </summary>
        private readonly ICardService cardService;
        private readonly IMailboxService mailboxService;
        private readonly IDialogService dialogService;
        private readonly IToastService toastService;

        /// <summary>
        /// The step the view model treats as active. NextStepCommandExecute switches on it, and
        /// ClearErrors reads it to decide which step's error fields to reset.
        /// </summary>
        private BoxCreationStep currentStep;

        private List<EmptyInfo> landingSlides;

        // Collection step
        private ObservableCollection<BoxEdition> editions;
        /// <summary>
        /// Kept beside editions instead of read from editions.Count so that the setter can also
        /// notify SelectedEditions. It must be updated every time Editions is replaced or shrunk.
        /// </summary>
        private int editionsCount;        
        
        // Closing, payment and shipping dates
        private string closingDate;        
        private string paymentDate;        
        private string shippingDate;        
        /// <summary>
        /// Raw payment timestamp from the started box. Only PaymentSoothing reads it, through
        /// CommonFunctions.FromUnixDate, while PaymentDate holds the already formatted text.
        /// </summary>
        private double paymentDateRaw;

        // Address
        private string name;
        private string lastName;
        private string street1;
        private string street2;
        private string city;
        private string zipCode;
        private string phone;
        private string notes;

        #region Errors
        private string nameError;
        private string lastNameError;
        private string streetError;
        private string cityError;
        private string zipCodeError;
        private string phoneError;
        private string provinceError;
        #endregion

        // Province
        private ObservableCollection<Province> provinces;
        private Province selectedProvince;

        // Shipping
        private ShippingMode selectedShipping;
        private bool showShippingError;

        // Payment method
        private string cardName;
        private string cardNumber;
        private string cardExpiry;
        private string cardCvc;

        #region Errors
        private string cardNameError;
        private string cardNumberError;
        private string cardExpiryError;
        private string cardCvcError;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Commands are created before any binding can read them, and the landing slides are built
        /// straight into the field, so no change notification is needed at construction time.
        /// </summary>
        public CreateBoxViewModel()
        {
            #region Dependency injection
            // Each service comes from the Xamarin.Forms DependencyService registry, so a
            // registration must exist for each interface before this view model is built.
            cardService = DependencyService.Get<ICardService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            dialogService = DependencyService.Get<IDialogService>();
            toastService = DependencyService.Get<IToastService>();
            #endregion

            InitializeCommands();
            InitializeLandingSlides();
        }
        #endregion

        #region Public properties
        public BoxCreationStep CurrentStep
        {
            get
            {
                return currentStep;
            }
            set
            {
                // The field is assigned before ClearErrors runs because ClearErrors switches on
                // currentStep. Entering the Address step therefore clears the address errors, not
                // the errors of the step being left.
                currentStep = value;
                RaisePropertyChanged(nameof(CurrentStep));
                ClearErrors();
            }
        }
        public List<EmptyInfo> LandingSlides
        {
            get
            {
                return landingSlides;
            }
            set
            {
                landingSlides = value;
                RaisePropertyChanged(nameof(LandingSlides));
            }
        }
        public ObservableCollection<BoxEdition> Editions
        {
            get
            {
                return editions;
            }
            set
            {
                editions = value;
                RaisePropertyChanged(nameof(Editions));
            }
        }
        public int EditionsCount
        {
            get
            {
                return editionsCount;
            }
            set
            {
                editionsCount = value;
                RaisePropertyChanged(nameof(EditionsCount));
                // SelectedEditions is computed from editionsCount, so every count change must also
                // notify it, or the summary text stays stale.
                RaisePropertyChanged(nameof(SelectedEditions));
            }
        }
        public string ClosingDate
        {
            get
            {
                return closingDate;
            }
            set
            {
                closingDate = value;
                RaisePropertyChanged(nameof(ClosingDate));
            }
        }
        public string PaymentDate
        {
            get
            {
                return paymentDate;
            }
            set
            {
                paymentDate = value;
                RaisePropertyChanged(nameof(PaymentDate));
            }
        }
        public string ShippingDate
        {
            get
            {
                return shippingDate;
            }
            set
            {
                shippingDate = value;
                RaisePropertyChanged(nameof(ShippingDate));
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                lastName = value;
                RaisePropertyChanged(nameof(LastName));
            }
        }
        public string Street1
        {
            get
            {
                return street1;
            }
            set
            {
                street1 = value;
                RaisePropertyChanged(nameof(Street1));
            }
        }
        public string Street2
        {
            get
            {
                return street2;
            }
            set
            {
                street2 = value;
                RaisePropertyChanged(nameof(Street2));
            }
        }
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
                RaisePropertyChanged(nameof(City));
            }
        }
        public string ZipCode
        {
            get
            {
                return zipCode;
            }
            set
            {
                zipCode = value;
                RaisePropertyChanged(nameof(ZipCode));
            }
        }
        public string Phone
        {
            get
            {
                return phone;
            }
            set
            {
                phone = value;
                RaisePropertyChanged(nameof(Phone));
            }
        }
        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
                RaisePropertyChanged(nameof(Notes));
            }
        }
        public string NameError
        {
            get
            {
                return nameError;
            }
            set
            {
                nameError = value;
                RaisePropertyChanged(nameof(NameError));
            }
        }
        public string LastNameError
        {
            get
            {
                return lastNameError;
            }
            set
            {
                lastNameError = value;
                RaisePropertyChanged(nameof(LastNameError));
            }
        }
        public string StreetError
        {
            get
            {
                return streetError;
            }
            set
            {
                streetError = value;
                RaisePropertyChanged(nameof(StreetError));
            }
        }
        public string CityError
        {
            get
            {
                return cityError;
            }
            set
            {
                cityError = value;
                RaisePropertyChanged(nameof(CityError));
            }
        }
        public string ZipCodeError
        {
            get
            {
                return zipCodeError;
            }
            set
            {
                zipCodeError = value;
                RaisePropertyChanged(nameof(ZipCodeError));
            }
        }
        public string PhoneError
        {
            get
            {
                return phoneError;
            }
            set
            {
                phoneError = value;
                RaisePropertyChanged(nameof(PhoneError));
            }
        }
        public string ProvinceError
        {
            get
            {
                return provinceError;
            }
            set
            {
                provinceError = value;
                RaisePropertyChanged(nameof(ProvinceError));
            }
        }
        public ObservableCollection<Province> Provinces
        {
            get
            {
                return provinces;
            }
            set
            {
                provinces = value;
                RaisePropertyChanged(nameof(Provinces));
                // Replacing the list can leave a picker showing no selection, so the selection is
                // notified again for the view to re-read it against the new items.
                RaisePropertyChanged(nameof(SelectedProvince));
            }
        }
        public Province SelectedProvince
        {
            get
            {
                return selectedProvince;
            }
            set
            {
                selectedProvince = value;
                RaisePropertyChanged(nameof(SelectedProvince));
            }
        }
        public ShippingMode SelectedShipping
        {
            get
            {
                return selectedShipping;
            }
            set
            {
                selectedShipping = value;
                RaisePropertyChanged(nameof(SelectedShipping));
            }
        }
        public bool ShowShippingError
        {
            get
            {
                return showShippingError;
            }
            set
            {
                showShippingError = value;
                RaisePropertyChanged(nameof(ShowShippingError));
            }
        }
        public string CardName
        {
            get
            {
                return cardName;
            }
            set
            {
                cardName = value;
                RaisePropertyChanged(nameof(CardName));
            }
        }
        public string CardNumber
        {
            get
            {
                return cardNumber;
            }
            set
            {
                cardNumber = value;
                RaisePropertyChanged(nameof(CardNumber));
            }
        }
        public string CardExpiry
        {
            get
            {
                return cardExpiry;
            }
            set
            {
                cardExpiry = value;
                RaisePropertyChanged(nameof(CardExpiry));
            }
        }
        public string CardCvc
        {
            get
            {
                return cardCvc;
            }
            set
            {
                cardCvc = value;
                RaisePropertyChanged(nameof(CardCvc));
            }
        }
        public string CardNameError
        {
            get
            {
                return cardNameError;
            }
            set
            {
                cardNameError = value;
                RaisePropertyChanged(nameof(CardNameError));
            }
        }
        public string CardNumberError
        {
            get
            {
                return cardNumberError;
            }
            set
            {
                cardNumberError = value;
                RaisePropertyChanged(nameof(CardNumberError));
            }
        }
        public string CardExpiryError
        {
            get
            {
                return cardExpiryError;
            }
            set
            {
                cardExpiryError = value;
                RaisePropertyChanged(nameof(CardExpiryError));
            }
        }
        public string CardCvcError
        {
            get
            {
                return cardCvcError;
            }
            set
            {
                cardCvcError = value;
                RaisePropertyChanged(nameof(CardCvcError));
            }
        }
        /// <summary>
        /// Summary text for the collections step. For example, a count of 0 (or below) gives the
        /// ChooseAtLeastOneCollection prompt, 1 gives "1 " plus the lowercased singular word, and 3
        /// gives "3 " plus the plural word.
        /// </summary>
        public string SelectedEditions
        {
            get
            {
                if (editionsCount > 0)
                {
                    if (editionsCount == 1)
                    {
                        return $"1 {Strings.Strings.Collection.ToLowerInvariant()}";
                    }

                    return $"{editionsCount} {Strings.Strings.Collections}";
                }

                return Strings.Strings.ChooseAtLeastOneCollection;
            }
        }
        public string PaymentSoothing
        {
            get
            {
                // Months is treated as a comma-separated list that is indexed by month number
                // minus one. A payment in March reads index 2, so the list needs all twelve
                // entries in calendar order.
                string[] monthStrings = Strings.Strings.Months.Split(',');
                DateTime paymentDateObj = CommonFunctions.FromUnixDate(paymentDateRaw);

                // The day number and the month name fill FormattedDate, and that result is then
                // placed into the BoxCreationPaymentSoothing sentence.
                string formattedDate = string.Format(Strings.Strings.FormattedDate, paymentDateObj.Day, $"{monthStrings[paymentDateObj.Month - 1]}");

                return string.Format(Strings.Strings.BoxCreationPaymentSoothing, formattedDate);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Every command is assigned once in InitializeCommands. The private setters raise no
        /// change notification, so they are expected to be set before the view binds.
        /// </summary>
        public Command NextStepCommand { get; private set; }
        public Command<BoxEdition> RemoveEditionCommand { get; private set; }
        public Command<BoxEdition> NavigateToEditionCommand { get; private set; }
        public Command SelectCourierShippingCommand { get; private set; }
        public Command SelectPostOfficeShippingCommand { get; private set; }
        public Command ShowAnnouncementDetailCommand { get; private set; }
        public Command OpenTermsOfServiceCommand { get; private set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged is raised here. Bound views
        /// keep the old values until later setters notify them, as StartBoxSetup does right after
        /// calling this. Provinces, selectedProvince, paymentDateRaw and landingSlides are not
        /// touched.
        /// </summary>
        public override void ClearBindingContext()
        {
            currentStep = BoxCreationStep.Landing;
            editions = null;
            editionsCount = 0;
            closingDate = null;
            paymentDate = null;
            shippingDate = null;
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
            // Unknown is the value SaveShippingMethod treats as "nothing chosen", so a fresh flow
            // forces the user to pick a shipping mode again.
            selectedShipping = ShippingMode.Unknown;
            showShippingError = false;

            cardName = null;
            cardNumber = null;
            cardExpiry = null;
            cardCvc = null;
            cardNameError = null;
            cardNumberError = null;
            cardExpiryError = null;
            cardCvcError = null;
        }
        public override bool NeedRefresh()
        {
            // Reads the "REFRESH_MY_BOX" flag from the mailbox service, defaulting to false when
            // nothing was posted.
            bool refresh = mailboxService.PickUp<bool>("REFRESH_MY_BOX", false);

            if (refresh)
            {
                // RefreshBoxEditions is async void, so this returns the flag before the editions
                // have been reloaded.
                RefreshBoxEditions();
            }

            return refresh;
        }
        /// <summary>
        /// The address validators share one pattern. A blank value fails, and the error text is set
        /// only when showEmptyError is true, so a caller can check silently. A passing value clears
        /// an existing error, and the setter is skipped when there is none, which avoids an extra
        /// notification. A silent failure leaves any earlier error text in place.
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
            // The length is taken on the raw text before SaveAddress trims it, and it must be
            // exactly 5. "28001" passes, while "2800" and "280011" fail.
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
            // Needs at least 9 characters of raw text, with spaces counted. "612345678" passes and
            // "61234567" fails.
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
            // Valid ids are 1 through 52. The placeholder id -1 and a null SelectedProvince fail
            // here.
            if (selectedProvince == null || selectedProvince.IdProvince < 1 || selectedProvince.IdProvince > 52)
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
        public bool ValidateCardName(bool showEmptyError = true)
        {
            // Whether an empty name produces an error is decided inside the card service, using
            // showEmptyError. This method only copies validation.Error into CardNameError on
            // failure, or clears it on success. A null name stays null through the ?. operators.
            Validation validation = cardService.ValidateName(cardName?.Trim(), showEmptyError);

            if (!validation.Success)
            {
                CardNameError = validation.Error;
            }
            else if (!string.IsNullOrEmpty(cardNameError))
            {
                CardNameError = null;
            }

            return validation.Success;
        }
        public bool ValidateCardNumber(bool showEmptyError = true)
        {
            // Spaces are stripped before validation, so "4242 4242 4242 4242" is checked as
            // sixteen digits. A null number is passed on as null.
            Validation validation = cardService.ValidateNumber(cardNumber?.Replace(" ", ""), showEmptyError);

            if (!validation.Success)
            {
                CardNumberError = validation.Error;
            }
            else if (!string.IsNullOrEmpty(cardNumberError))
            {
                CardNumberError = null;
            }

            return validation.Success;
        }
        public bool ValidateCardExpiry(bool showEmptyError = true)
        {
            // Expiry and CVC are passed to the service exactly as typed, with no trimming.
            Validation validation = cardService.ValidateExpiry(cardExpiry, showEmptyError);

            if (!validation.Success)
            {
                CardExpiryError = validation.Error;
            }
            else if (!string.IsNullOrEmpty(cardExpiryError))
            {
                CardExpiryError = null;
            }

            return validation.Success;
        }
        public bool ValidateCardCvc(bool showEmptyError = true)
        {
            Validation validation = cardService.ValidateCvc(cardCvc, showEmptyError);

            if (!validation.Success)
            {
                CardCvcError = validation.Error;
            }
            else if (!string.IsNullOrEmpty(cardCvcError))
            {
                CardCvcError = null;
            }

            return validation.Success;
        }
        #endregion

        #region Command methods
        private void InitializeCommands()
        {
            // Each async lambda becomes an async void delegate inside Command, so Execute returns
            // before the awaited work finishes. The busy checks in the called methods are what
            // prevent overlapping runs.
            NextStepCommand = new Command(async () => await NextStepCommandExecute());
            RemoveEditionCommand = new Command<BoxEdition>(async (BoxEdition edition) => await RemoveEditionCommandExecute(edition));
            NavigateToEditionCommand = new Command<BoxEdition>(async (BoxEdition edition) => await NavigateToEditionCommandExecute(edition));
            // The two shipping buttons differ only in the ShippingMode they pass: ASM for courier
            // and Correos for the post office.
            SelectCourierShippingCommand = new Command(() => SelectShipping(ShippingMode.ASM));
            SelectPostOfficeShippingCommand = new Command(() => SelectShipping(ShippingMode.Correos));
            // ShowDialogMenuCommand and OptionSelectedCommand are assigned here but not declared
            // in this class, so their properties are inherited.
            ShowDialogMenuCommand = new Command(() => ShowDialogMenuCommandExecute());
            OptionSelectedCommand = new Command<string>(async (string option) => await OptionSelectedCommandExecute(option));
            ShowAnnouncementDetailCommand = new Command(async () => await ShowAnnouncementDetailCommandExecute());
            // The terms page is opened through the auto-login helper with the stored login data,
            // which is the same route OptionSelectedCommandExecute uses for "TermsOfUse".
            OpenTermsOfServiceCommand = new Command(async () => await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_BOX_TERMSOFUSE, CommonSettings.LoginData)));
        }
        private void InitializeLandingSlides()
        {
            // Three fixed slides, in display order, each pairing a bundled image name with a
            // localized message.
            landingSlides = new List<EmptyInfo>();
            landingSlides.Add(new EmptyInfo {
                Image = "box_slide_1.png",
                Message = Strings.Strings.BoxLandingSlide1
            });
            landingSlides.Add(new EmptyInfo
            {
                Image = "box_slide_2.png",
                Message = Strings.Strings.BoxLandingSlide2
            });
            landingSlides.Add(new EmptyInfo
            {
                Image = "box_slide_3.png",
                Message = Strings.Strings.BoxLandingSlide3
            });
        }
        private async void RefreshBoxEditions()
        {
            // Uses the silent busy flag so other guarded actions wait while the editions reload.
            IsSilentlyBusy = true;

            IEnumerable<BoxEdition> editions = null;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                editions = await WebApiProvider.GetMyBoxEditionsAsync();
            }, true);

            // When the fetch yields null, for example after a failed request, the current Editions
            // and count are kept rather than cleared.
            if (editions != null)
            {
                Editions = editions != null ? new ObservableCollection<BoxEdition>(editions) : null;
                // Inside this method the local variable editions hides the field, so this.editions
                // is the collection that was just assigned through Editions.
                EditionsCount = this.editions != null ? this.editions.Count : 0;
            }

            IsSilentlyBusy = false;
        }
        private async Task NextStepCommandExecute()
        {
            // Every step except Payment hides the cover loader at the end. This includes a
            // Collections step with no editions, where nothing advances.
            bool hideLoader = true;

            switch (currentStep)
            {
                case BoxCreationStep.Landing:
                    // The step advances to Collections after StartBoxSetup returns, even when the
                    // box could not be started or the call was skipped because the view model was
                    // busy.
                    await StartBoxSetup();
                    ViewModelLocator.Instance.MyBoxViewModel.SetBoxCreationStep(BoxCreationStep.Collections);
                    break;
                case BoxCreationStep.Collections:
                    // The collections step can only be left with at least one edition selected.
                    // Otherwise the tap does nothing beyond hiding the loader.
                    if (editions != null && editions.Count > 0)
                    {
                        await ShowMyBoxCoverLoader();
                        ViewModelLocator.Instance.MyBoxViewModel.SetBoxCreationStep(BoxCreationStep.Address);
                    }
                    break;
                case BoxCreationStep.Address:
                    // Address and Shipping advance only when their save returned true. A
                    // validation error, a busy state or a failed request keeps the user on the
                    // same step.
                    if (await SaveAddress())
                    {
                        ViewModelLocator.Instance.MyBoxViewModel.SetBoxCreationStep(BoxCreationStep.Shipping);
                    }
                    break;
                case BoxCreationStep.Shipping:
                    if (await SaveShippingMethod())
                    {
                        ViewModelLocator.Instance.MyBoxViewModel.SetBoxCreationStep(BoxCreationStep.Payment);
                    }
                    break;
                case BoxCreationStep.Payment:
                    await FinishBoxSetup();
                    // FinishBoxSetup and OnPaymentResponse hide the loader themselves, including
                    // after the bank authentication modal closes, so hiding it here would remove
                    // it while payment is still running.
                    hideLoader = false;
                    break;
            }

            if (hideLoader)
            {
                ViewModelLocator.Instance.MyBoxViewModel.ShowCoverLoader = false;
            }
        }
        private async Task StartBoxSetup()
        {
            // Skipped entirely when another operation holds the silent busy flag. In that case no
            // box is started and no fields change.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await ShowMyBoxCoverLoader();

                // Load provinces
                if (provinces == null || provinces.Count == 0)
                {
                    // Provinces are fetched only while the cached list is null or empty, so a
                    // later run of the flow reuses the list, placeholder included.
                    IEnumerable<Province> lProv = null;
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        lProv = await WebApiProvider.GetProvincesAsync();
                    });

                    if (lProv != null)
                    {
                        // The collection is first built in the field so the placeholder can be
                        // inserted at index 0. Assigning it back through Provinces then raises the
                        // notifications for the list and the selection.
                        provinces = new ObservableCollection<Province>(lProv);
                        // It wasn't originally in the list, but we need to set it for list indexing & serialization purposes
                        provinces.Insert(0, new Province { Name = Strings.Strings.SelectProvince, IdProvince = -1 });
                        Provinces = provinces;
                    }
                }

                MyBoxInProgress box = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    box = await WebApiProvider.StartBoxCreationAsync();
                });

                // When the start call returns null, the fields from any earlier run are left as
                // they were.
                if (box != null)
                {
                    // Clear current data
                    ClearBindingContext();

                    // New properties
                    MyBox.Properties = box.Properties;

                    // My selected editions
                    Editions = box.MyEditions != null ? new ObservableCollection<BoxEdition>(box.MyEditions) : null;
                    // The count is read from the field that Editions has just set. A null edition
                    // list counts as 0, which makes SelectedEditions show the prompt.
                    EditionsCount = editions != null ? editions.Count : 0;

                    // My selected dates
                    ClosingDate = box.CurrentBox.FormattedClosingDate(true);
                    // The formatted strings feed the date labels. The raw payment timestamp is
                    // kept separately for PaymentSoothing.
                    PaymentDate = box.CurrentBox.FormattedPaymentDate(true);
                    ShippingDate = box.CurrentBox.FormattedShippingDate(true);
                    paymentDateRaw = box.CurrentBox.PaymentDate;

                    // Address
                    if (box.Properties.Address == null)
                    {
                        // Pointing at the placeholder keeps the picker index valid when there is
                        // no saved address. If provinces failed to load, no province is selected.
                        SelectedProvince = provinces?.FirstOrDefault();
                    }
                    else
                    {
                        Name = box.Properties.Address.Name;
                        LastName = box.Properties.Address.LastName;
                        Street1 = box.Properties.Address.Street1;
                        Street2 = box.Properties.Address.Street2;
                        City = box.Properties.Address.City;
                        ZipCode = box.Properties.Address.ZipCode;
                        Phone = box.Properties.Address.Phone;
                        Notes = box.Properties.Address.Notes;
                        // If the saved province is not in the list, or provinces failed to load,
                        // this yields null, and ValidateAddressProvince then reports no province.
                        SelectedProvince = provinces?.Where(province => province.IdProvince == box.Properties.Address.IdProvince).FirstOrDefault();
                    }

                    // Shipping
                    if (box.Properties.IdShippingMode != ShippingMode.Unknown)
                    {
                        // When the saved mode is Unknown, the value stays as ClearBindingContext
                        // left it, which is also Unknown, so the user must choose.
                        SelectedShipping = box.Properties.IdShippingMode;
                    }
                }

                IsSilentlyBusy = false;
            }
        }
        private async Task<bool> SaveAddress()
        {
            // Returning false while busy keeps NextStepCommandExecute on the Address step.
            if (!IsSilentlyBusy)
            {
                // All seven validators run one after another into separate variables rather than
                // in one && chain, so every invalid field shows its error at once instead of only
                // the first.
                bool nameValid = ValidateAddressName();
                bool lastNameValid = ValidateAddressLastName();
                bool streetValid = ValidateAddressStreet();
                bool cityValid = ValidateAddressCity();
                bool zipCodeValid = ValidateAddressZipCode();
                bool phoneValid = ValidateAddressPhone();
                bool provinceValid = ValidateAddressProvince();

                if (nameValid && lastNameValid && streetValid && cityValid && zipCodeValid && phoneValid && provinceValid)
                {
                    IsSilentlyBusy = true;
                    await ShowMyBoxCoverLoader();

                    // Values are trimmed before sending. Street2 is optional, so it is trimmed
                    // only when present, and Notes is sent as typed. IdCountry is a fixed value
                    // and is not read from user input.
                    UserAddress newAddress = new UserAddress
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

                    bool success = false;
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        success = await WebApiProvider.UpdateBoxAddressAsync(newAddress);
                    });

                    // The failure dialog is awaited before the busy flag is released, so the user
                    // cannot start another save while it is open.
                    if (!success)
                    {
                        await dialogService.ShowDialogAsync(Strings.Strings.Address, Strings.Strings.ChangeAddressError, Strings.Strings.Understood);
                    }

                    IsSilentlyBusy = false;

                    return success;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }
        private async Task<bool> SaveShippingMethod()
        {
            // A busy view model returns false without touching the error flag.
            if (!IsSilentlyBusy)
            {
                // Force shipping selected
                if (selectedShipping == ShippingMode.Unknown)
                {
                    // No request is sent until a mode is chosen. SelectShipping hides this error
                    // again as soon as one is picked.
                    ShowShippingError = true;
                    return false;
                }

                IsSilentlyBusy = true;
                await ShowMyBoxCoverLoader();

                bool success = false;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    success = await WebApiProvider.UpdateBoxShippingAsync(selectedShipping);
                });

                if (!success)
                {
                    await dialogService.ShowDialogAsync(Strings.Strings.ShippingMethod, Strings.Strings.ChangeShippingMethodError, Strings.Strings.Understood);
                }

                IsSilentlyBusy = false;

                return success;
            }

            return false;
        }
        private async Task FinishBoxSetup()
        {
            // When busy, or when any card field is invalid, this returns without showing the
            // loader. NextStepCommandExecute does not hide it in this step either.
            if (!IsSilentlyBusy)
            {
                // Every card validator runs, so all card errors appear together.
                bool cardNameValid = ValidateCardName();
                bool cardNumberValid = ValidateCardNumber();
                bool cardExpiryValid = ValidateCardExpiry();
                bool cardCvcValid = ValidateCardCvc();

                if (cardNameValid && cardNumberValid && cardExpiryValid && cardCvcValid)
                {
                    IsSilentlyBusy = true;
                    await ShowMyBoxCoverLoader();

                    bool awaitingAuthentication = false;

                    // The card service receives the raw field values, without the trimming or
                    // space removal that the validators apply to their own copies.
                    NewUserPayment payment = await cardService.TokenizeCard(cardName, cardNumber, cardExpiry, cardCvc);

                    if (payment != null)
                    {
                        PaymentResult<UserPayment> result = null;
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            result = await WebApiProvider.UpdateBoxPaymentAsync(payment);
                        });

                        // A null result, for example after a failed request, only hides the loader
                        // and shows no dialog.
                        if (result != null)
                        {
                            if (result.Status == PaymentStatus.AuthenticationRequested)
                            {
                                // Marks that the busy flag must outlive this method, because the
                                // message handler below resets it once the authentication modal
                                // answers.
                                awaitingAuthentication = true;

                                // The subscription is registered before the modal is pushed, so a
                                // response cannot arrive before anyone is listening.
                                MessagingCenter.Subscribe<ScaAuthenticationViewModel, ScaAuthenticationResult>(this, "scaresponse", async (sender, scaResponse) =>
                                {
                                    // Unsubscribes first, so only one response is handled per
                                    // subscription and a later payment attempt does not stack a
                                    // second handler.
                                    MessagingCenter.Unsubscribe<ScaAuthenticationViewModel, ScaAuthenticationResult>(this, "scaresponse");

                                    if (scaResponse != null)
                                    {
                                        if (scaResponse.Success)
                                        {
                                            // On successful authentication the payment token is
                                            // replaced with the returned PaymentId, and the
                                            // capture call replaces result. When authentication
                                            // reports failure, result is still the
                                            // AuthenticationRequested one, so OnPaymentResponse
                                            // shows the payment error dialog.
                                            payment.Token = scaResponse.PaymentId;

                                            // Execute final confirmation
                                            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                                            {
                                                result = await WebApiProvider.UpdateBoxPaymentCaptureAsync(payment);
                                            });
                                        }

                                        // Execute callback
                                        await OnPaymentResponse(result);
                                    }
                                    else
                                    {
                                        // A null response does not call OnPaymentResponse, so
                                        // there is no dialog and the loader is only hidden.
                                        ViewModelLocator.Instance.MyBoxViewModel.ShowCoverLoader = false;
                                    }

                                    // IsSilentlyBusy stays true while the modal is open. Here it
                                    // is reset when the response arrives.
                                    IsSilentlyBusy = false;
                                });

                                // The authentication modal is given the ActionUrl from the payment
                                // result. Control returns here without waiting for the answer,
                                // which arrives through the subscription above.
                                await NavigationService.PushModalAsync<ScaAuthenticationViewModel>(vm =>
                                {
                                    vm.Url = result.ActionUrl;
                                });
                            }
                            else
                            {
                                // Any other status, including failures, goes straight to
                                // OnPaymentResponse, which decides between success and the error
                                // dialog.
                                await OnPaymentResponse(result);
                                IsSilentlyBusy = false;
                            }
                        }
                        else
                        {
                            ViewModelLocator.Instance.MyBoxViewModel.ShowCoverLoader = false;
                        }
                    }
                    else
                    {
                        // Tokenization returned nothing, so no payment request is sent and the
                        // user is told the payment method has errors.
                        await dialogService.ShowDialogAsync(Strings.Strings.ChangePaymentMethod, Strings.Strings.PaymentMethodHasErrors, Strings.Strings.Understood);
                        ViewModelLocator.Instance.MyBoxViewModel.ShowCoverLoader = false;
                    }

                    // While bank authentication is pending, the response handler resets this
                    // instead.
                    if (!awaitingAuthentication)
                    {
                        IsSilentlyBusy = false;
                    }
                }
            }
        }
        private async Task OnPaymentResponse(PaymentResult<UserPayment> result)
        {
            // Only a Success status counts. A null result and every other status fall through to
            // the error dialog.
            if (result?.Status == PaymentStatus.Success)
            {
                MyBox updatedBox = null;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    // The box is fetched again after payment so that MyBoxViewModel receives the
                    // server's current state rather than local data.
                    updatedBox = await WebApiProvider.GetMyBoxAsync();
                });

                // When the fetch returns null, neither the box-created notification nor the
                // clearing happens, and no error is shown. Only the loader is hidden.
                if (updatedBox != null)
                {
                    // Notify view model that box has been created (and will be shown)
                    await ViewModelLocator.Instance.MyBoxViewModel.OnBoxCreated(updatedBox);

                    // Clear data
                    ClearBindingContext();
                }
            }
            else
            {
                await dialogService.ShowDialogAsync(Strings.Strings.ChangePaymentMethod, Strings.Strings.PaymentMethodHasErrors, Strings.Strings.Understood);
            }

            // Reached on every path, so whatever the payment outcome, the loader is hidden once a
            // response has been handled.
            ViewModelLocator.Instance.MyBoxViewModel.ShowCoverLoader = false;
        }
        private async Task RemoveEditionCommandExecute(BoxEdition edition)
        {
            // Guarded by IsBusy rather than IsSilentlyBusy, like the other commands in this file
            // are not.
            if (!IsBusy)
            {
                MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(
                    Strings.Strings.RemoveCollection,
                    Strings.Strings.RemoveBoxEditionAlertMessage,
                    MessageBoxButton.YesNo,
                    "OK",
                    Strings.Strings.RemoveBoxOkButton,
                    Strings.Strings.BetterNot,
                    "Cancel");

                // Only an explicit Yes removes the edition. Any other button leaves the box
                // unchanged.
                if (result == MessageBoxResult.Yes)
                {
                    bool success = false;
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        success = await WebApiProvider.RemoveBoxEditionAsync(edition.Id);
                    });

                    if (success)
                    {
                        // The item is looked up by Id in the current collection rather than
                        // removed by the passed instance, so a different object with the same Id
                        // is still removed.
                        Editions.Remove(editions.FirstOrDefault(e => e.Id == edition.Id));
                        // The count is set from the collection after the removal, which also
                        // refreshes SelectedEditions.
                        EditionsCount = editions.Count;

                        // Wait a little bit and notify!
                        await Task.Delay(500);

                        // The toast is shown 500 ms after the list changes, so it follows the
                        // removal on screen.
                        toastService.ShowToast(Strings.Strings.RemovedCollectionFromBox, false);
                    }
                }
            }
        }
        private async Task NavigateToEditionCommandExecute(BoxEdition edition)
        {
            // The busy flag is held across the page push, so rapid taps open the detail page only
            // once.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<SerieDetailViewModel>(vm => 
                {
                    // A minimal header is built from the edition's id, cover and title with TypeId
                    // 0. ForceLoad then asks the detail page to fetch the rest.
                    vm.SerieHeader = new CollectionItem
                    {
                        Id = edition.Id,
                        Image = edition.Cover,
                        Title = edition.Title,
                        TypeId = 0
                    };
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }
        private void ClearErrors()
        {
            // Landing and Collections have no error fields, so they fall to the default case and
            // nothing is cleared.
            switch (currentStep)
            {
                case BoxCreationStep.Address:
                    NameError = null;
                    LastNameError = null;
                    StreetError = null;
                    CityError = null;
                    ZipCodeError = null;
                    PhoneError = null;
                    ProvinceError = null;
                    break;
                case BoxCreationStep.Shipping:
                    ShowShippingError = false;
                    break;
                case BoxCreationStep.Payment:
                    CardNameError = null;
                    CardNumberError = null;
                    CardExpiryError = null;
                    CardCvcError = null;
                    break;
                default:
                    break;
            }
        }
        private void SelectShipping(ShippingMode shipping)
        {
            SelectedShipping = shipping;

            // The error flag is written only when it is currently set, which avoids raising a
            // notification for a value that is already false.
            if (ShowShippingError)
            {
                ShowShippingError = false;
            }
        }
        private void ShowDialogMenuCommandExecute()
        {
            // The flag is set and released with no await in between, so it only blocks opening the
            // menu while another operation already holds it.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                var myBoxVM = ViewModelLocator.Instance.MyBoxViewModel;
                // The menu kind is set before the menu is made visible, so MyBoxViewModel shows
                // the box setup options from the start.
                myBoxVM.MenuToShow = BoxDialogMenu.BoxSetup;
                myBoxVM.ShowDialogMenu = true;

                IsSilentlyBusy = false;
            }
        }
        private async Task OptionSelectedCommandExecute(string option)
        {
            // Hide dialog
            ViewModelLocator.Instance.MyBoxViewModel.ShowDialogMenu = false;

            // Option names without a case here leave url null. The menu is still hidden, but no
            // page is opened.
            string url = null;
            switch (option)
            {
                case "FrequentAskedQuestions":
                    url = CommonSettings.SELRITRO_WEB_ABOUT_BOX;
                    break;
                case "Contact":
                    url = CommonSettings.SELRITRO_WEB_REPORT;
                    break;
                case "TermsOfUse":
                    url = CommonSettings.SELRITRO_WEB_BOX_TERMSOFUSE;
                    break;
            }

            if (url != null)
            {
                // Every known option opens its web page through the same auto-login helper with
                // the stored login data.
                await OpenUrl(CommonFunctions.AutoLoginToSelritro(url, CommonSettings.LoginData));
            }
        }
        private async Task ShowAnnouncementDetailCommandExecute()
        {
            await NavigationService.PushPopupAsync<BoxAnnouncementPopupViewModel>(vm => 
            {
                // The popup receives the announcement currently held on MyBox, whatever it was
                // when the command ran.
                vm.Announcement = MyBox.Announcement;
            });
        }
        private async Task ShowMyBoxCoverLoader()
        {
            // Initial loading
            ViewModelLocator.Instance.MyBoxViewModel.ShowCoverLoader = true;

            // Awaiting the delay hands control back to the UI loop after the loader is switched
            // on, so the caller's following work starts after the loader has had a chance to
            // appear.
            await Task.Delay(200);
        }
        #endregion
    }
}
