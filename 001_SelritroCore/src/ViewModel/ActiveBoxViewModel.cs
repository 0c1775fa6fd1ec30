/*
 * Shows the user's current box. Items, next-box items, suggestions, totals, payment, address and
 * shipping mode are copied out of MyBox whenever the base class reports a change, and are
 * refreshed from web responses after a comic is removed or restored. Menu commands write the menu
 * kind and visibility into the shared MyBoxViewModel from ViewModelLocator, and the option the
 * user picks there comes back through OptionSelectedCommandExecute. The tapped item is kept in
 * selectedItem between ShowMenu and the "RemoveComic" option, so the item menu has to be shown
 * before that option is chosen. IsBusy guards the network actions, and IsSilentlyBusy guards
 * dialogs and menus against repeated taps.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.ViewModel
{
    public class ActiveBoxViewModel : BoxViewModelBase
    {
        /// <summary>
        /// Both services are resolved once from the Xamarin.Forms DependencyService in the
        /// constructor, so an implementation must be registered before this view model is created.
        /// </summary>
        private readonly IDialogService dialogService;
        private readonly IToastService toastService;

        /// <summary>
        /// Every refresh assigns a new collection through the property setters instead of changing
        /// the existing one, and that is what keeps the item counts up to date.
        /// </summary>
        private ObservableCollection<BoxItem> boxItems;
        private ObservableCollection<BoxItem> nextBoxItems;
        private ObservableCollection<BoxEdition> suggestions;

        private int boxItemsCount;
        private int nextBoxItemsCount;
        /// <summary>
        /// Number of removed comics that an undo would bring back: it is read from the server in
        /// OnMyBoxChanged, goes up by one for each successful removal and goes back to 0 after a
        /// successful undo.
        /// </summary>
        private int ignoredItemsCount;
        private int activeCollectionsCount;

        private BoxOrder previousBoxOrder;
        /// <summary>
        /// Payment, address and shipping mode are also replaced one at a time by the OnXChanged
        /// overrides below, without a full refresh from MyBox.
        /// </summary>
        private UserPayment paymentMethod;
        private UserAddress address;
        private ShippingMode idShippingMethod;

        private decimal total;
        private decimal subtotal;
        private decimal shippingCost;

        //! Estado interno
        private BoxItem selectedItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveBoxViewModel" /> class.
        /// </summary>
        public ActiveBoxViewModel()
        {
            this.dialogService = DependencyService.Get<IDialogService>();
            this.toastService = DependencyService.Get<IToastService>();

            this.InitializeCommands();
        }

        #region Properties

        public ObservableCollection<BoxItem> BoxItems
        {
            get => this.boxItems;

            set
            {
                this.boxItems = value;
                // A null collection gives a count of 0. The count is taken when the collection is
                // assigned, so adding to or removing from the same instance later does not change
                // it.
                this.BoxItemsCount = this.boxItems != null ? this.boxItems.Count : 0;
                this.RaisePropertyChanged("BoxItems");
            }
        }

        public ObservableCollection<BoxItem> NextBoxItems
        {
            get => this.nextBoxItems;

            set
            {
                this.nextBoxItems = value;
                this.NextBoxItemsCount = this.nextBoxItems != null ? this.nextBoxItems.Count : 0;
                this.RaisePropertyChanged("NextBoxItems");
            }
        }

        public ObservableCollection<BoxEdition> Suggestions
        {
            get => this.suggestions;

            set
            {
                this.suggestions = value;
                this.RaisePropertyChanged("Suggestions");
            }
        }

        public BoxOrder PreviousBoxOrder
        {
            get => this.previousBoxOrder;

            set
            {
                this.previousBoxOrder = value;
                this.RaisePropertyChanged("PreviousBoxOrder");
            }
        }

        public UserPayment PaymentMethod
        {
            get => this.paymentMethod;

            set
            {
                this.paymentMethod = value;
                this.RaisePropertyChanged("PaymentMethod");
            }
        }

        public UserAddress Address
        {
            get => this.address;

            set
            {
                this.address = value;
                this.RaisePropertyChanged("Address");
            }
        }

        public ShippingMode IdShippingMethod
        {
            get => this.idShippingMethod;

            set
            {
                this.idShippingMethod = value;
                this.RaisePropertyChanged("IdShippingMethod");
            }
        }

        public decimal Total
        {
            get => this.total;

            set
            {
                this.total = value;
                this.RaisePropertyChanged("Total");
            }
        }

        public decimal Subtotal
        {
            get => this.subtotal;

            set
            {
                this.subtotal = value;
                this.RaisePropertyChanged("Subtotal");
            }
        }

        public decimal ShippingCost
        {
            get => this.shippingCost;

            set
            {
                this.shippingCost = value;
                this.RaisePropertyChanged("ShippingCost");
            }
        }

        public int ActiveCollectionsCount
        {
            get => this.activeCollectionsCount;

            set
            {
                this.activeCollectionsCount = value;
                this.RaisePropertyChanged("ActiveCollectionsCount");
            }
        }

        public int BoxItemsCount
        {
            get => this.boxItemsCount;

            set
            {
                this.boxItemsCount = value;
                this.RaisePropertyChanged("BoxItemsCount");
                // HeadingText is derived from boxItems, so it is announced again here; because
                // this setter runs inside the BoxItems setter, every replacement of the collection
                // updates the heading.
                this.RaisePropertyChanged("HeadingText");
            }
        }

        public int NextBoxItemsCount
        {
            get => this.nextBoxItemsCount;

            set
            {
                this.nextBoxItemsCount = value;
                this.RaisePropertyChanged("NextBoxItemsCount");
            }
        }

        public int IgnoredItemsCount
        {
            get => this.ignoredItemsCount;

            set
            {
                this.ignoredItemsCount = value;
                this.RaisePropertyChanged("IgnoredItemsCount");
                // UndoRemovedComics builds its text from this count, so bindings are told to fetch
                // a freshly built string.
                this.RaisePropertyChanged("UndoRemovedComics");
            }
        }

        /// <summary>
        /// Null while no collection is loaded; otherwise a count of 3 picks YourBoxIsFilling and a
        /// count of 0 picks TictacTictac.
        /// </summary>
        public string HeadingText => this.boxItems != null
                    ? this.boxItems.Count > 0 ? Strings.Strings.YourBoxIsFilling : Strings.Strings.TictacTictac
                    : null;

        /// <summary>
        /// A new FormattedString is built on every read: a gray message followed by a tappable blue
        /// Undo span. A count of 1 uses the singular text, and a count of 3 puts 3 into the plural
        /// format. The keys TextLightGray and MoreButtonBlue must exist in the application
        /// resources for the colour casts to work.
        /// </summary>
        public FormattedString UndoRemovedComics
        {
            get
            {
                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span
                {
                    Text = this.ignoredItemsCount == 1 ? $"{Strings.Strings.RemovedComic}. " : $"{string.Format(Strings.Strings.RemovedComics, this.ignoredItemsCount)}. ",
                    ForegroundColor = (Color)Application.Current.Resources["TextLightGray"],
                    FontSize = 14,
                });
                formattedString.Spans.Add(new Span
                {
                    Text = Strings.Strings.Undo,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            // Tapping the span runs the same undo logic as
                            // UndoRemovedComicsCommand, through a new Command created each time
                            // the string is built.
                            Command = new Command(async () => await this.UndoRemovedComicsCommandExecute())
                        }
                    },
                    ForegroundColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                    FontSize = 14,
                });

                return formattedString;
            }
        }

        /// <summary>
        /// The four date texts are null until both MyBox and its CurrentBox are set; each puts a
        /// localized label in front of the date that CurrentBox formats.
        /// </summary>
        public string BoxClosingDate =>
            this.MyBox != null && this.MyBox.CurrentBox != null
                ? $"{Strings.Strings.BoxWillBeClosed} {this.MyBox.CurrentBox.FormattedClosingDate(false)}"
                : null;

        public string BoxDeadlineDate =>
            this.MyBox != null && this.MyBox.CurrentBox != null
                ? string.Format(Strings.Strings.AddComicsUntilDate, this.MyBox.CurrentBox.FormattedDeadlineDate(false))
                : null;

        public string BoxPaymentDate =>
            this.MyBox != null && this.MyBox.CurrentBox != null
                ? $"{Strings.Strings.PaymentWillBeDone} {this.MyBox.CurrentBox.FormattedPaymentDate(false)}"
                : null;

        public string BoxShippingDate =>
            this.MyBox != null && this.MyBox.CurrentBox != null
                ? $"{Strings.Strings.ShipmentWillBeDone} {this.MyBox.CurrentBox.FormattedShippingDate(false)}"
                : null;

        #endregion //! Properties

        #region Commands

        public Command UndoRemovedComicsCommand { get; private set; }
        public Command ShowPriceInfoCommand { get; private set; }
        public Command<BoxItem> ShowBoxItemMenuCommand { get; private set; }

        #endregion //! Commands

        #region Initialize Methods

        public void InitializeCommands()
        {
            this.UndoRemovedComicsCommand = new Command(async () => await this.UndoRemovedComicsCommandExecute());

            // ShowDialogMenuCommand and OptionSelectedCommand are inherited properties. Assigning
            // them here is what lets the shared menu call back into this view model.
            this.ShowDialogMenuCommand = new Command(() => this.ShowMenu(CommonEnums.BoxDialogMenu.Default));
            // The item menu passes the tapped item so that a later "RemoveComic" option knows
            // which comic to remove.
            this.ShowBoxItemMenuCommand = new Command<BoxItem>((BoxItem selectedItem) => this.ShowMenu(CommonEnums.BoxDialogMenu.BoxItem, selectedItem));
            this.OptionSelectedCommand = new Command<string>(async option => await this.OptionSelectedCommandExecute(option));

            this.ShowPriceInfoCommand = new Command(async () => await this.ShowPriceInfoCommandExecute());
        }

        #endregion //! Initialize Methods

        /// <summary>
        /// MyBox.CurrentBox and MyBox.Properties are read without null checks, so both must be set
        /// before this runs. The lists are copied into new ObservableCollections, so changes made
        /// here do not affect MyBox's own lists.
        /// </summary>
        public override void OnMyBoxChanged()
        {
            this.BoxItems = this.MyBox.CurrentBox.Items != null
                ? new ObservableCollection<BoxItem>(this.MyBox.CurrentBox.Items)
                : null;

            this.NextBoxItems = this.MyBox.NextBoxItems != null
                ? new ObservableCollection<BoxItem>(this.MyBox.NextBoxItems)
                : null;

            this.Suggestions = this.MyBox.Suggestions != null
                ? new ObservableCollection<BoxEdition>(this.MyBox.Suggestions)
                : null;

            this.PreviousBoxOrder = this.MyBox.PreviousBoxOrder;

            this.ActiveCollectionsCount = this.MyBox.Properties.ActiveEditionsCount;
            this.IgnoredItemsCount = this.MyBox.CurrentBox.IgnoredItemsCount;

            this.PaymentMethod = this.MyBox.Properties.Payment;
            this.Address = this.MyBox.Properties.Address;
            this.IdShippingMethod = this.MyBox.Properties.IdShippingMode;

            // The totals are taken as given; this class never computes them, and each removal or
            // undo replaces them with the figures from the response.
            this.Total = this.MyBox.CurrentBox.Total;
            this.Subtotal = this.MyBox.CurrentBox.Subtotal;
            this.ShippingCost = this.MyBox.CurrentBox.ShippingCost;
        }

        /// <summary>
        /// These overrides only copy a value chosen elsewhere into the bound property; no request
        /// is sent.
        /// </summary>
        public override void OnAddressChanged(UserAddress newAddress)
        {
            this.Address = newAddress;
        }

        public override void OnShippingChanged(ShippingMode newShipping)
        {
            this.IdShippingMethod = newShipping;
        }

        public override void OnPaymentChanged(UserPayment newPayment)
        {
            this.PaymentMethod = newPayment;
        }

        /// <summary>
        /// The shared menu is hidden first, and then the option string is acted on; an unknown
        /// option only closes the menu. The navigate commands are called with ?. so an unset
        /// command is skipped.
        /// </summary>
        private async Task OptionSelectedCommandExecute(string option)
        {
            ViewModelLocator.Instance.MyBoxViewModel.ShowDialogMenu = false;

            switch (option)
            {
                case "AddCollections":
                    this.NavigateToBoxEditionsCommand?.Execute(null);
                    break;

                case "ManageBox":
                    this.NavigateToBoxSettingsCommand?.Execute(null);
                    break;

                case "RemoveComic":
                    // selectedItem is the last item that ShowMenu received and is not cleared
                    // here, so it keeps that item until another one is tapped.
                    await this.RemoveComic(this.selectedItem);
                    break;
            }
        }

        /// <summary>
        /// IsBusy is set and cleared here around the request rather than by the helper, so it
        /// covers both the request and the property updates. If the response is null, only IsBusy
        /// changes.
        /// </summary>
        private async Task UndoRemovedComicsCommandExecute()
        {
            if (!this.IsBusy)
            {
                this.IsBusy = true;

                BoxResponseBase response = null;

                await this.ExecuteInternetBoundWithoutIsBusyAsync(async () => response = await this.WebApiProvider.UndoRemovedBoxComicAsync());

                if (response != null)
                {
                    this.BoxItems = response.BoxItems != null
                        ? new ObservableCollection<BoxItem>(response.BoxItems)
                        : null;

                    this.NextBoxItems = response.NextBoxItems != null
                        ? new ObservableCollection<BoxItem>(response.NextBoxItems)
                        : null;

                    this.Subtotal = response.Subtotal;
                    this.ShippingCost = response.ShippingCost;
                    this.Total = response.Total;

                    // After a successful undo nothing is left to restore, so the count goes back
                    // to 0 and the setter has the undo text rebuilt.
                    this.IgnoredItemsCount = 0;
                }

                this.IsBusy = false;
            }
        }

        private async Task RemoveComic(BoxItem item)
        {
            if (!this.IsBusy)
            {
                // Asks for confirmation; only an OK result goes on to the request, and any other
                // answer leaves the box as it is.
                var response = await this.dialogService.ShowExtendedDialogAsync(Strings.Strings.RemoveComic, Strings.Strings.RemoveBoxComicWarning, CommonEnums.MessageBoxButton.OKCancel, Strings.Strings.RemoveBoxOkButton, "Yes", "No", Strings.Strings.Cancel);
                if (response == CommonEnums.MessageBoxResult.OK)
                {
                    BoxResponseBase myResponse = null;

                    // myResponse stays null if the request does not produce a result, and then
                    // both the update and the toast are skipped.
                    await this.ExecuteInternetBoundAsync(async () => myResponse = await this.WebApiProvider.RemoveBoxComicAsync(item.Id));

                    if (myResponse != null)
                    {
                        // The updates are posted to the main thread. The count rises by one for
                        // each removal, so 2 becomes 3 and the undo text switches to the plural
                        // form with 3.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.BoxItems = myResponse.BoxItems != null
                                ? new ObservableCollection<BoxItem>(myResponse.BoxItems)
                                : null;

                            this.NextBoxItems = myResponse.NextBoxItems != null
                                ? new ObservableCollection<BoxItem>(myResponse.NextBoxItems)
                                : null;

                            this.Subtotal = myResponse.Subtotal;
                            this.ShippingCost = myResponse.ShippingCost;
                            this.Total = myResponse.Total;

                            this.IgnoredItemsCount++;
                        });

                        // BeginInvokeOnMainThread does not wait for the posted update, so this
                        // short pause gives it time to apply before the toast is shown.
                        await Task.Delay(500);

                        this.toastService.ShowToast(Strings.Strings.RemovedComicFromBox);
                    }
                }
            }
        }

        /// <summary>
        /// IsSilentlyBusy stops a second tap from opening another dialog, and it is cleared once
        /// the awaited dialog returns.
        /// </summary>
        private async Task ShowPriceInfoCommandExecute()
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                await this.dialogService.ShowDialogAsync(string.Empty, Strings.Strings.FinalBoxPriceCanVary, Strings.Strings.Understood);

                this.IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// selectedItem is replaced only when an item is given, so opening the default menu keeps
        /// the last tapped item. MyBoxViewModel draws the menu from the kind and visibility set
        /// here, and the busy flag is set and cleared within this synchronous call.
        /// </summary>
        private void ShowMenu(CommonEnums.BoxDialogMenu menuToShow, BoxItem selectedItem = null)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                if (selectedItem != null)
                {
                    this.selectedItem = selectedItem;
                }

                var viewModel = ViewModelLocator.Instance.MyBoxViewModel;
                viewModel.MenuToShow = menuToShow;
                viewModel.ShowDialogMenu = true;

                this.IsSilentlyBusy = false;
            }
        }
    }
}
