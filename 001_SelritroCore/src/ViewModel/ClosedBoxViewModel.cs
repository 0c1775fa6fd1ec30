/*
 * Shows a closed box. OnMyBoxChanged copies status, items, totals, payment, address and shipping
 * mode from MyBox into bindable properties, whose setters also raise the computed display
 * properties. The pay command calls PayBoxAsync; when the server asks for authentication, it opens
 * a modal page and finishes in a MessagingCenter handler that captures the payment.
 * OnPaymentResponse then either reloads the box and shows the success view, or opens the payment
 * update page. It clears the shared payment loader and IsSilentlyBusy itself, because it can run
 * after PayCommandExecute has returned.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ClosedBoxViewModel : BoxViewModelBase
    {
        private readonly IDialogService dialogService;

        #region BackProps
        /// <summary>
        /// Backing fields for the bound properties. ignoredItemsCount has no property and is only
        /// kept to pass into the order detail header.
        /// </summary>
        private BoxStatus status;
        private ObservableCollection<BoxItem> boxItems;
        private int boxItemCount;
        private UserPayment paymentMethod;
        private UserAddress address;
        private ShippingMode idShippingMethod;
        private decimal total;
        private decimal subtotal;
        private decimal shippingCost;
        private int ignoredItemsCount;
        #endregion

        #region Props
        public BoxStatus Status
        {
            get => status;
            // Also raises ShowPayNowZone, which reads status.
            set
            {
                status = value;
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(ShowPayNowZone));
            }
        }

        public ObservableCollection<BoxItem> BoxItems
        {
            get => boxItems;
            set
            {
                boxItems = value;
                RaisePropertyChanged(nameof(BoxItems));
            }
        }

        public int BoxItemCount
        {
            get => boxItemCount;
            // A change raises FormattedBoxItemCount, ComicsInBox and ShowPayNowZone, the three
            // computed properties that read boxItemCount.
            set
            {
                boxItemCount = value;
                RaisePropertyChanged(nameof(BoxItemCount));
                RaisePropertyChanged(nameof(FormattedBoxItemCount));
                RaisePropertyChanged(nameof(ComicsInBox));
                RaisePropertyChanged(nameof(ShowPayNowZone));
            }
        }

        public UserPayment PaymentMethod
        {
            get => paymentMethod;
            set
            {
                paymentMethod = value;
                RaisePropertyChanged(nameof(PaymentMethod));
            }
        }

        public UserAddress Address
        {
            get => address;
            set
            {
                address = value;
                RaisePropertyChanged(nameof(Address));
            }
        }

        public ShippingMode IdShippingMethod
        {
            get => idShippingMethod;
            set
            {
                idShippingMethod = value;
                RaisePropertyChanged(nameof(IdShippingMethod));
            }
        }

        public decimal Total
        {
            get => total;
            // Also raises FormattedTotal, which reads total.
            set
            {
                total = value;
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(FormattedTotal));
            }
        }

        public decimal Subtotal
        {
            get => subtotal;
            set
            {
                subtotal = value;
                RaisePropertyChanged(nameof(Subtotal));
            }
        }

        public decimal ShippingCost
        {
            get => shippingCost;
            set
            {
                shippingCost = value;
                RaisePropertyChanged(nameof(ShippingCost));
            }
        }

        /// <summary>
        /// True only for ErrorPayment with at least one comic. For example, ErrorPayment with a
        /// count of 0 hides the zone.
        /// </summary>
        public bool ShowPayNowZone => status == BoxStatus.ErrorPayment && boxItemCount > 0;
        
        /// <summary>
        /// Interpolation uses the current culture, so 12.5 shows as "12.5 €" or "12,5 €" depending
        /// on that culture.
        /// </summary>
        public string FormattedTotal => $"{total} €";
        /// <summary>
        /// A count of 1 gives "1 " plus the lowercased singular string. Any other count, including
        /// 0, uses the plural string as is; for example, 3 gives "3 " followed by Comics.
        /// </summary>
        public string FormattedBoxItemCount => boxItemCount == 1
            ? $"1 {Strings.Strings.Comic.ToLowerInvariant()}"
            : $"{boxItemCount} {Strings.Strings.Comics}";
        /// <summary>
        /// A count of 1 uses the singular sentence; every other count, including 0, is inserted
        /// into the plural format string.
        /// </summary>
        public string ComicsInBox => boxItemCount == 1 ? Strings.Strings.ClosedBoxComicYouHave : string.Format(Strings.Strings.ClosedBoxComicsYouHave, boxItemCount);
        #endregion

        #region Commands
        public Command<BoxItem> ShowBoxItemMenuCommand { get; private set; }
        public Command PayCommand { get; private set; }
        public Command NavigateToOrderDetailCommand { get; private set; }
        #endregion

        /// <summary>
        /// The base constructor has already built the navigation commands. This one adds the menu
        /// and pay commands, including the two that the base leaves unassigned.
        /// </summary>
        public ClosedBoxViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            InitializeCommands();
        }

        #region Methods
        /// <summary>
        /// This is public and separate from the base class's private InitializeCommands, which
        /// still runs first from the base constructor.
        /// </summary>
        public void InitializeCommands()
        {
            ShowDialogMenuCommand = new Command(() => ShowDialogMenuCommandExecute());
            OptionSelectedCommand = new Command<string>((option) => OptionSelectedCommandExecute(option));
            PayCommand = new Command(async () => await PayCommandExecute());
            NavigateToOrderDetailCommand = new Command(async () => await NavigateToOrderDetailCommandExecute());
        }

        /// <summary>
        /// Assumes CurrentBox and Properties are non-null. Items are copied into a new
        /// ObservableCollection, or BoxItems becomes null when the box has none. BoxItemCount comes
        /// from ComicCount, not from the item list.
        /// </summary>
        public override void OnMyBoxChanged()
        {
            Status = MyBox.CurrentBox.Status;
            BoxItems = MyBox.CurrentBox.Items != null ? new ObservableCollection<BoxItem>(MyBox.CurrentBox.Items) : null;
            BoxItemCount = MyBox.CurrentBox.ComicCount;
            PaymentMethod = MyBox.Properties.Payment;
            Address = MyBox.Properties.Address;
            Total = MyBox.CurrentBox.Total;
            Subtotal = MyBox.CurrentBox.Subtotal;
            ShippingCost = MyBox.CurrentBox.ShippingCost;
            IdShippingMethod = MyBox.Properties.IdShippingMode;
            ignoredItemsCount = MyBox.CurrentBox.IgnoredItemsCount;
        }

        /// <summary>
        /// These overrides only update the bound values. The new address, mode or payment arrives
        /// from the page that sent it back.
        /// </summary>
        public override void OnAddressChanged(UserAddress newAddress)
        {
            Address = newAddress;
        }

        public override void OnShippingChanged(ShippingMode newShipping)
        {
            IdShippingMethod = newShipping;
        }

        public override void OnPaymentChanged(UserPayment newPayment)
        {
            PaymentMethod = newPayment;
        }
        #endregion

        #region CommandExecutes
        private void ShowDialogMenuCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;


                // MenuToShow is set before ShowDialogMenu, so the shared view model already has
                // the Default menu when it opens.
                MyBoxViewModel myBoxViewModel = ViewModelLocator.Instance.MyBoxViewModel;
                myBoxViewModel.MenuToShow = BoxDialogMenu.Default;
                myBoxViewModel.ShowDialogMenu = true;

                IsSilentlyBusy = false;
            }
        }

        private void OptionSelectedCommandExecute(string option)
        {
            // The menu is closed for every option. Only the add-collections and manage-box keys go
            // on to navigate; any other key, including the help keys, returns after closing.
            ViewModelLocator.Instance.MyBoxViewModel.ShowDialogMenu = false;

            switch (option)
            {
                default:
                    return;
                case ADD_COLLECTIONS_MENU_OPTION:
                    // Null is passed as the bool? parameter.
                    NavigateToBoxEditionsCommand?.Execute(null);
                    break;
                case MANAGE_BOX_MENU_OPTION:
                    NavigateToBoxSettingsCommand?.Execute(null);
                    break;
            }
        }

        private async Task PayCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // The loader on the shared MyBoxViewModel stays on until OnPaymentResponse or one
                // of the null branches turns it off.
                ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentLoader = true;
                PaymentResult<object> result = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    result = await WebApiProvider.PayBoxAsync();
                });

                // A null result, such as a failed call, skips every branch except the last else,
                // which clears ShowPaymentLoader.
                if (result != null)
                {
                    if (result.Status == PaymentStatus.AuthenticationRequested)
                    {
                        // This subscribes before the modal push so the authentication page's reply
                        // is caught. The handler unsubscribes before awaiting anything, so only
                        // the first reply is handled even if another arrives during the capture
                        // call.
                        MessagingCenter.Subscribe<ScaAuthenticationViewModel, ScaAuthenticationResult>(this, "scaresponse", async (sender, scaResponse) =>
                        {
                            MessagingCenter.Unsubscribe<ScaAuthenticationViewModel, ScaAuthenticationResult>(this, "scaresponse");

                            // A null reply only hides the loader. It neither reloads the box nor
                            // opens the payment update page.
                            if (scaResponse != null)
                            {
                                if (scaResponse.Success)
                                {
                                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                                    {
                                        // The capture result replaces the first result through the
                                        // closure. If the capture call yields null, the payment
                                        // is treated as failed in the next line.
                                        PaymentResult<object> scaCapResult = await WebApiProvider.PayBoxCaptureAsync(scaResponse.PaymentId);
                                        result = scaCapResult;
                                    });

                                    // Success requires the capture result's status to be Success.
                                    // A failed capture goes to the payment update path.
                                    await OnPaymentResponse(result?.Status == PaymentStatus.Success);
                                }
                                else
                                {
                                    await OnPaymentResponse(false);
                                }
                            }
                            else
                            {
                                ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentLoader = false;
                            }
                        });

                        await NavigationService.PushModalAsync<ScaAuthenticationViewModel>((vm) =>
                        {
                            // The ActionUrl from the first result is the page the modal loads for
                            // authentication.
                            vm.Url = result.ActionUrl;
                        });
                    }
                    else
                    {
                        // Any status other than AuthenticationRequested is final: Success reloads
                        // the box, and every other status opens the payment update page.
                        await OnPaymentResponse(result.Status == PaymentStatus.Success);
                    }
                }
                else
                {
                    ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentLoader = false;
                }

                // On the authentication path this is reached right after the modal push, possibly
                // before the reply arrives. OnPaymentResponse clears the flag again when it runs
                // later.
                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToOrderDetailCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The order detail page can change the order, and its reply replaces the items and
                // totals here. BoxItemCount is recomputed from the new collection, giving 0 when
                // it is null, and Status is left as it was.
                MessagingCenter.Subscribe<BoxOrderDetailViewModel, BoxOrderResponse>(this, "boxOrderChanged", (sender, boxOrder) =>
                {
                    if (boxOrder != null)
                    {
                        BoxItems = boxOrder.BoxItems != null ? new ObservableCollection<BoxItem>(boxOrder.BoxItems) : null;
                        BoxItemCount = boxItems?.Count ?? 0;
                        Total = boxOrder.Total;
                        Subtotal = boxOrder.Subtotal;
                        ShippingCost = boxOrder.ShippingCost;
                        ignoredItemsCount = boxOrder.IgnoredItemsCount;
                    }

                    MessagingCenter.Unsubscribe<BoxOrderDetailViewModel, BoxOrderResponse>(this, "boxOrderChanged");
                });

                await NavigationService.PushModalAsync<BoxOrderDetailViewModel>((vm) =>
                {
                    // The header is built from the current fields. Items passes the existing
                    // collection, and CanUndoRemovedComics comes from the shared MyBoxViewModel
                    // settings.
                    vm.Header = new BoxOrderHeader
                    {
                        Items = boxItems,
                        IgnoredItemsCount = ignoredItemsCount,
                        Total = total,
                        Subtotal = subtotal,
                        ShippingCost = shippingCost,
                        CanUndoRemovedComics = ViewModelLocator.Instance.MyBoxViewModel.Settings.CanUndoClosedBox
                    };
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Called with true only after a Success status, and with false for any other final status
        /// or a declined authentication.
        /// </summary>
        private async Task OnPaymentResponse(bool success)
        {
            if (success)
            {
                MyBox updatedBox = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    updatedBox = await WebApiProvider.GetMyBoxAsync();
                });

                if (updatedBox != null)
                {
                    // The success view is shown, then 200 ms later the loader is hidden and the
                    // busy flag cleared, before the fetched box replaces the shared contents.
                    ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentSuccessView = true;
                    await Task.Delay(200);
                    ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentLoader = false;
                    IsSilentlyBusy = false;
                    // If GetMyBoxAsync yields null, none of these steps run and the else branch
                    // clears the loader.
                    ViewModelLocator.Instance.MyBoxViewModel.SetContents(updatedBox);
                }
                else
                {
                    ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentLoader = false;
                    IsSilentlyBusy = false;
                }
            }
            else
            {
                // On failure, the update page is opened with TryPayment set. An updated box it
                // sends back under "payBox" replaces the shared contents when it is non-null.
                MessagingCenter.Subscribe<UpdateBoxPaymentViewModel, MyBox>(this, "payBox", (sender, updatedBox) =>
                {
                    if (updatedBox != null)
                    {
                        ViewModelLocator.Instance.MyBoxViewModel.SetContents(updatedBox);
                    }

                    MessagingCenter.Unsubscribe<UpdateBoxPaymentViewModel, MyBox>(this, "payBox");
                });

                await NavigationService.PushModalAsync<UpdateBoxPaymentViewModel>((vm) =>
                {
                    // Requires PaymentMethod to be set; its IdMode is handed to the page as the
                    // current method.
                    vm.ActualMethod = paymentMethod.IdMode;
                    vm.TryPayment = true;
                });
                // This runs once the modal push has been awaited, not when a retried payment
                // finishes.
                ViewModelLocator.Instance.MyBoxViewModel.ShowPaymentLoader = false;
                IsSilentlyBusy = false;
            }
        }
        #endregion
    }
}
