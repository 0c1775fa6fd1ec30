/*
 * Holds the shared box state and the navigation commands of the box screens. Setting MyBox
 * notifies derived classes through OnMyBoxChanged. Each command opens a page or popup, usually
 * after subscribing to a MessagingCenter message that the opened view model sends back. Those
 * handlers pass the returned address, shipping mode or payment to the virtual On...Changed hooks,
 * or refresh the shared MyBoxViewModel from ViewModelLocator. Every navigation execute method is
 * guarded by IsSilentlyBusy. ShowDialogMenuCommand and OptionSelectedCommand are not assigned here
 * and must be set by a derived class.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public abstract class BoxViewModelBase : ViewModelBase
    {
        #region Constants
        /// <summary>
        /// Option keys that a dialog menu passes to OptionSelectedCommand, where a derived class's
        /// handler matches them in switch cases.
        /// </summary>
        public const string ADD_COLLECTIONS_MENU_OPTION = "AddCollections";
        public const string MANAGE_BOX_MENU_OPTION = "ManageBox";
        public const string REMOVE_COMIC_MENU_OPTION = "RemoveComic";
        public const string FAQ_MENU_OPTION = "FrequentAskedQuestions";
        public const string CONTACT_MENU_OPTION = "Contact";
        public const string TOS_MENU_OPTION = "TermsOfUse";

        /// <summary>
        /// Button keys matched in SelectedHelpButtonCommandExecute. They share their values with
        /// the FAQ, contact and terms menu options, so a string matches either set alike.
        /// </summary>
        public const string FAQ_BUTTON = "FrequentAskedQuestions";
        public const string CONTACT_BUTTON = "Contact";
        public const string TOS_MENU_BUTTON = "TermsOfUse";
        #endregion

        #region Props
        private MyBox myBox;
        public MyBox MyBox
        {
            get => myBox;
            // Assigning null stores it and still raises PropertyChanged, but it skips
            // OnMyBoxChanged, so overrides may assume MyBox is non-null. The hook runs before the
            // MyBox notification, so the properties it sets are raised first.
            set
            {
                myBox = value;

                if (myBox != null)
                {
                    OnMyBoxChanged();
                }

                RaisePropertyChanged(nameof(MyBox));
            }
        }
        #endregion

        #region Commands
        public Command<BoxItem> NavigateToComicDetailCommand { get; private set; }
        public Command ShowDialogMenuCommand { get; set; }
        public Command OptionSelectedCommand { get; set; }
        public Command NavigateToBoxSettingsCommand { get; private set; }
        public Command<bool?> NavigateToBoxEditionsCommand { get; private set; }
        public Command<BoxEdition> AddSerieToBoxCommand { get; private set; }
        public Command<UserAddress> UpdateAddressCommand { get; private set; }
        public Command<ShippingMode> UpdateShippingCommand { get; private set; }
        public Command<UserPayment> UpdatePaymentCommand { get; private set; }
        public Command<string> SelectedHelpButtonCommand { get; private set; }
        #endregion

        /// <summary>
        /// This runs before any derived constructor, so the commands built here already exist when
        /// a derived class adds its own.
        /// </summary>
        public BoxViewModelBase()
        {
            InitializeCommands();
        }

        #region Methods
        /// <summary>
        /// Empty hooks. Callers pass address and payment values already checked against null, and a
        /// shipping mode only when it differs from the one shown.
        /// </summary>
        public virtual void OnMyBoxChanged() { }

        public virtual void OnAddressChanged(UserAddress newAddress) { }
        public virtual void OnShippingChanged(ShippingMode newShipping) { }
        public virtual void OnPaymentChanged(UserPayment newPayment) { }
        #endregion

        #region CommandExecutes
        private void InitializeCommands()
        {
            // Each command wraps its execute method in an async lambda, so Execute returns at the
            // first await rather than when the work is done.
            NavigateToComicDetailCommand = new Command<BoxItem>(async (item) => await NavigateToComicDetailCommandExecute(item));
            NavigateToBoxSettingsCommand = new Command(async () => await NavigateToBoxSettingsCommandExecute());
            NavigateToBoxEditionsCommand = new Command<bool?>(async (showOwnedEditions) => await NavigateToBoxEditionsCommandExecute(showOwnedEditions));
            AddSerieToBoxCommand = new Command<BoxEdition>(async (serie) => await AddSerieToBoxCommandExecute(serie));
            UpdateAddressCommand = new Command<UserAddress>(async (address) => await UpdateAddressCommandExecute(address));
            UpdateShippingCommand = new Command<ShippingMode>(async (shipping) => await UpdateShippingCommandExecute(shipping));
            UpdatePaymentCommand = new Command<UserPayment>(async (payment) => await UpdatePaymentCommandExecute(payment));
            SelectedHelpButtonCommand = new Command<string>(async (buttonName) => await SelectedHelpButtonCommandExecute(buttonName));
        }

        /// <summary>
        /// Requires a non-null item. Its Id, Title, Subtitle and Image become the detail page's
        /// header, with Subtitle stored as IssueNumber, and ForceLoad is set on the pushed view
        /// model.
        /// </summary>
        private async Task NavigateToComicDetailCommandExecute(BoxItem item)
        {
            if (!IsSilentlyBusy)
            {
                // The flag is set before the await and cleared after it, so a second tap while the
                // push is still awaited finds it set and does nothing. The other guarded methods
                // follow the same pattern.
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                {
                    vm.ComicHeader = new CollectionItem
                    {
                        Id = item.Id,
                        Title = item.Title,
                        IssueNumber = item.Subtitle,
                        Image = item.Image
                    };
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToBoxSettingsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // This subscribes before the push so a "cancelBox" message from the settings page
                // is caught. The handler unsubscribes after its first message, and a non-null box
                // replaces the contents of the shared MyBoxViewModel.
                MessagingCenter.Subscribe<MyBoxSettingsViewModel, MyBox>(this, "cancelBox", (sender, updatedBox) =>
                {
                    if (updatedBox != null)
                    {
                        ViewModelLocator.Instance.MyBoxViewModel.SetContents(updatedBox);
                    }

                    MessagingCenter.Unsubscribe<MyBoxSettingsViewModel, MyBox>(this, "cancelBox");
                });

                await NavigationService.PushAsync<MyBoxSettingsViewModel>((vm) =>
                {
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToBoxEditionsCommandExecute(bool? showOwnedEditions)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The list mode comes from myBox.Properties.UserHasBoxEditions: Owned when true,
                // All otherwise. This means myBox and its Properties must be set before this runs.
                await NavigationService.PushAsync<AddBoxEditionViewModel>((vm) =>
                {
                    vm.Initialize(myBox.Properties.UserHasBoxEditions ? BoxEditions.Owned : BoxEditions.All);
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task AddSerieToBoxCommandExecute(BoxEdition serie)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // A non-null MyBoxEdition in the "addBoxSerie" reply triggers a full Reload of the
                // shared MyBoxViewModel rather than a local change. A null reply only removes the
                // subscription.
                MessagingCenter.Subscribe<AddBoxSeriePopupViewModel, MyBoxEdition>(this, "addBoxSerie", async (sender, response) =>
                {
                    if (response != null)
                    {
                        await ViewModelLocator.Instance.MyBoxViewModel.Reload();
                    }

                    MessagingCenter.Unsubscribe<AddBoxSeriePopupViewModel, MyBoxEdition>(this, "addBoxSerie");
                });

                await NavigationService.PushPopupAsync<AddBoxSeriePopupViewModel>((vm) =>
                {
                    vm.Initialize(serie);
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task UpdateAddressCommandExecute(UserAddress address)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // A non-null address sent back by the update page goes to OnAddressChanged, and
                // the handler then unsubscribes so later messages are ignored.
                MessagingCenter.Subscribe<UpdateBoxAddressViewModel, UserAddress>(this, "updateAddress", (sender, newAddress) =>
                {
                    if (newAddress != null)
                    {
                        OnAddressChanged(newAddress);
                    }

                    MessagingCenter.Unsubscribe<UpdateBoxAddressViewModel, UserAddress>(this, "updateAddress");
                });

                await NavigationService.PushAsync<UpdateBoxAddressViewModel>((vm) =>
                {
                    vm.Address = address;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task UpdateShippingCommandExecute(ShippingMode shipping)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // This handler tests the reply against the mode passed in rather than against
                // null, so OnShippingChanged runs only when a different mode comes back.
                MessagingCenter.Subscribe<UpdateBoxShippingViewModel, ShippingMode>(this, "updateShipping", (sender, newShippingMethod) =>
                {
                    if (newShippingMethod != shipping)
                    {
                        OnShippingChanged(newShippingMethod);
                    }

                    MessagingCenter.Unsubscribe<UpdateBoxShippingViewModel, ShippingMode>(this, "updateShipping");
                });

                await NavigationService.PushAsync<UpdateBoxShippingViewModel>((vm) =>
                {
                    vm.ActualShipping = shipping;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task UpdatePaymentCommandExecute(UserPayment payment)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // A non-null payment method from the payment page goes to OnPaymentChanged. The
                // current method is handed to the page as CurrentMethod.
                MessagingCenter.Subscribe<BoxPaymentMethodViewModel, UserPayment>(this, "updatePayment", (sender, newPaymentMethod) =>
                {
                    if (newPaymentMethod != null)
                    {
                        OnPaymentChanged(newPaymentMethod);
                    }

                    MessagingCenter.Unsubscribe<BoxPaymentMethodViewModel, UserPayment>(this, "updatePayment");
                });

                await NavigationService.PushAsync<BoxPaymentMethodViewModel>((vm) =>
                {
                    vm.CurrentMethod = payment;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Not guarded by IsSilentlyBusy. Each known button opens a web page built by
        /// AutoLoginToSelritro from a site constant and the stored LoginData. Any other name,
        /// including null, matches no case and does nothing.
        /// </summary>
        private async Task SelectedHelpButtonCommandExecute(string buttonName)
        {
            switch (buttonName)
            {
                case FAQ_BUTTON:
                    await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_ABOUT_BOX, CommonSettings.LoginData));
                    break;
                case CONTACT_BUTTON:
                    await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_REPORT, CommonSettings.LoginData));
                    break;
                case TOS_MENU_BUTTON:
                    await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_BOX_TERMSOFUSE, CommonSettings.LoginData));
                    break;
            }
        }
        #endregion
    }
}
