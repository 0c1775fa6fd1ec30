/*
 * Shows and edits the contents of one box order. Assigning Header copies its items, count and
 * prices into observable properties, and from then on the view model works on its own copy.
 * Removing a comic asks for confirmation, calls the web API and applies the returned prices, while
 * undo replaces the list with the server's. Removal takes two steps: ShowDialogMenuCommand
 * remembers the tapped item, then OptionSelectedCommand acts on it. When the page is left,
 * CanGoBack compares the local list with Header.Items and broadcasts the result under
 * "boxOrderChanged".
 */
using Selritro.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.ViewModel
{
    public class BoxOrderDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Option key compared in OptionSelectedCommandExecute; any other option only closes the
        /// menu.
        /// </summary>
        public const string REMOVE_COMIC_MENU_OPTION = "RemoveComic";

        /// <summary>
        /// Resolved once in the constructor through DependencyService and used for the removal
        /// confirmation.
        /// </summary>
        readonly IDialogService dialogService;

        /// <summary>
        /// The order as last assigned. Removals and undo do not update it, so BoxContentsChanged
        /// can compare the local list against it.
        /// </summary>
        BoxOrderHeader header;
        ObservableCollection<BoxItem> boxItems;
        int boxItemCount;
        int ignoredItemsCount;
        decimal total;
        decimal subtotal;
        decimal shippingCost;
        bool showDialogMenu;
        bool showUndoZone;

        /// <summary>
        /// Set by ShowDialogMenuCommandExecute and read by OptionSelectedCommandExecute, so the
        /// menu must be opened before an option is chosen.
        /// </summary>
        BoxItem selectedItem;
        /// <summary>
        /// Null hides the empty-box message; it is filled when the list has no items.
        /// </summary>
        EmptyInfo emptyInfoToShow;

        public BoxOrderDetailViewModel() : base()
        {
            dialogService = DependencyService.Get<IDialogService>();
            InitializeCommands();
        }

        public BoxOrderHeader Header
        {          
            get
            {
                return header;
            }
            set
            {
                // Header must be non-null with a non-null Items list, because OnHeaderChanged
                // reads them straight away.
                header = value;
                RaisePropertyChanged("Header");

                OnHeaderChanged();
            }
        }

        public ObservableCollection<BoxItem> BoxItems
        {
            get
            {
                return boxItems;
            }
            set
            {
                boxItems = value;
                RaisePropertyChanged("BoxItems");
            }
        }

        public int BoxItemCount
        {
            get
            {
                return boxItemCount;
            }
            set
            {
                boxItemCount = value;
                RaisePropertyChanged("BoxItemCount");
                // The formatted count is derived from this value, so its change is announced too.
                RaisePropertyChanged("FormattedBoxItemCount");
            }
        }

        public int IgnoredItemsCount
        {
            get
            {
                return ignoredItemsCount;
            }
            set
            {
                ignoredItemsCount = value;
                RaisePropertyChanged("IgnoredItemsCount");
                // UndoRemovedComics text depends on this count and is rebuilt on each read, so
                // bindings are told to fetch it again.
                RaisePropertyChanged("UndoRemovedComics");
            }
        }

        public decimal Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
                RaisePropertyChanged("Total");
            }
        }

        public decimal Subtotal
        {
            get
            {
                return subtotal;
            }
            set
            {
                subtotal = value;
                RaisePropertyChanged("Subtotal");
                RaisePropertyChanged("FormattedSubtotal");
            }
        }

        public decimal ShippingCost
        {
            get
            {
                return shippingCost;
            }
            set
            {
                shippingCost = value;
                RaisePropertyChanged("ShippingCost");
                RaisePropertyChanged("FormattedShippingCost");
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get
            {
                return emptyInfoToShow;
            }
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged("EmptyInfoToShow");
            }
        }

        public bool ShowDialogMenu
        {
            get
            {
                return showDialogMenu;
            }
            set
            {
                showDialogMenu = value;
                RaisePropertyChanged("ShowDialogMenu");
            }
        }

        public bool ShowUndoZone
        {
            get
            {
                return showUndoZone;
            }
            set
            {
                showUndoZone = value;
                RaisePropertyChanged("ShowUndoZone");
            }
        }

        /// <summary>
        /// Builds a new two-span text on every read: a gray removal notice and a blue Undo link.
        /// Tapping the link runs the same undo as UndoRemovedComicsCommand. For example, a count of
        /// 1 uses the singular string, while 3 fills the plural format with 3.
        /// </summary>
        public FormattedString UndoRemovedComics
        {
            get
            {
                FormattedString formatString = new FormattedString();
                formatString.Spans.Add(new Span()
                {
                    Text = (ignoredItemsCount == 1 ? Strings.Strings.RemovedComic : string.Format(Strings.Strings.RemovedComics, ignoredItemsCount)) + ". ",
                    ForegroundColor = (Color)Application.Current.Resources["TextLightGray"],
                    FontSize = 14
                });
                formatString.Spans.Add(new Span()
                {
                    Text = Strings.Strings.Undo,
                    ForegroundColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                    FontSize = 14,
                    GestureRecognizers = {
                        new TapGestureRecognizer()
                        {
                            Command = new Command(async() => await UndoRemovedComicsCommandExecute())
                        }
                    }
                });

                return formatString;
            }
        }

        public string FormattedBoxItemCount
        {
            get
            {
                // For example, a count of 3 gives " (3)".
                return " (" + boxItemCount + ")";
            }
        }

        public string FormattedSubtotal
        {
            get
            {
                return (subtotal).ToString() + " €";
            }
        }

        public string FormattedShippingCost
        {
            get
            {
                // A positive cost shows its amount. Zero shows "0 €" only when the subtotal is
                // also zero; otherwise it shows the Free text. For example, cost 0 with subtotal
                // 12.50 gives Free, and cost 3.95 gives "3.95 €" under a culture that uses a
                // decimal point.
                if (shippingCost > 0 || (shippingCost == 0 && subtotal == 0))
                    return (shippingCost).ToString() + " €";
                else
                    return Strings.Strings.Free;
            }
        }

        public Command UndoRemovedComicsCommand { get; private set; }
        public Command<BoxItem> ShowDialogMenuCommand { get; private set; }
        public Command OptionSelectedCommand { get; private set; }

        public void InitializeCommands()
        {
            UndoRemovedComicsCommand = new Command(async() => await UndoRemovedComicsCommandExecute());
            ShowDialogMenuCommand = new Command<BoxItem>((selectedItem) => ShowDialogMenuCommandExecute(selectedItem));
            OptionSelectedCommand = new Command<string>(async (option) => await OptionSelectedCommandExecute(option));
        }

        /// <summary>
        /// Always allows leaving. The message carries new contents when the list differs from
        /// Header.Items and null when it does not, so subscribers must handle null.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            MessagingCenter.Send<BoxOrderDetailViewModel, BoxOrderResponse>(this, "boxOrderChanged", BoxContentsChanged());

            return Task.FromResult(true);
        }

        /// <summary>
        /// Only stores the item and opens the menu; removal waits for OptionSelectedCommandExecute.
        /// </summary>
        void ShowDialogMenuCommandExecute(BoxItem selectedItem)
        {
            this.selectedItem = selectedItem;
            ShowDialogMenu = true;
        }

        async Task OptionSelectedCommandExecute(string option)
        {
            // The menu closes for any option before that option is acted on.
            ShowDialogMenu = false;

            if(option == REMOVE_COMIC_MENU_OPTION)
            {
                await RemoveComic(this.selectedItem);
            }
        }

        async Task UndoRemovedComicsCommandExecute()
        {
            // The IsBusy check makes a second tap do nothing while a request runs. IsBusy is
            // cleared whether or not a response arrived.
            if (!IsBusy) {
                IsBusy = true;

                BoxResponseBase response = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
                    response = await WebApiProvider.UndoRemovedBoxComicAsync();
                });

                // A null response leaves every property unchanged.
                if (response != null) {
                    // The server's list replaces the local one wholesale; a null list leaves
                    // BoxItems empty and the count at zero.
                    BoxItems = response.BoxItems != null ? new ObservableCollection<BoxItem>(response.BoxItems) : new ObservableCollection<BoxItem>();
                    
                    BoxItemCount = boxItems != null ? boxItems.Count : 0;
                    Subtotal = response.Subtotal;
                    ShippingCost = response.ShippingCost;
                    Total = response.Total;

                    // After undo, nothing counts as removed and the empty-state message is
                    // cleared.
                    IgnoredItemsCount = 0;
                    EmptyInfoToShow = null;
                }

                IsBusy = false;
            }
        }

        async Task RemoveComic(BoxItem removedItem)
        {
            if (!IsBusy) {
                // Only the OK result continues; cancelling the dialog changes nothing.
                if((await dialogService.ShowExtendedDialogAsync(Strings.Strings.RemoveComic, Strings.Strings.RemoveBoxComicWarning, MessageBoxButton.OKCancel, Strings.Strings.RemoveBoxOkButton, "Yes", "No", Strings.Strings.Cancel)) == MessageBoxResult.OK)
                {
                    IsBusy = true;

                    BoxResponseBase response = null;

                    await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
                        // The server receives the item's Id; local state changes only after a
                        // non-null reply.
                        response = await WebApiProvider.RemoveBoxComicAsync(removedItem.Id);                       
                    });

                    if (response != null) {
                        // The collection and properties are bound to the UI, so the updates are
                        // queued onto the main thread. IsBusy below may therefore be cleared
                        // before they run.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Matches by Id rather than by reference. If no item matches, Remove
                            // gets null and the list stays as it was.
                            BoxItems.Remove(BoxItems.FirstOrDefault(boxItem => boxItem.Id == removedItem.Id));
                            BoxItemCount = boxItems.Count;
                            Subtotal = response.Subtotal;
                            ShippingCost = response.ShippingCost;
                            Total = response.Total;

                            // Each removal adds one to the count shown in the undo text; undo
                            // resets it to zero.
                            IgnoredItemsCount++;

                            if (boxItemCount == 0)
                                EmptyInfoToShow = new EmptyInfo()
                                {
                                    Title = Strings.Strings.BoxIsEmpty,
                                    Message = Strings.Strings.UndoToResetBox,
                                    Image = null
                                };
                        });
                    }

                    IsBusy = false;
                }
            }
        }

        void OnHeaderChanged()
        {
            // Copies Header.Items into a new collection, so later removals change BoxItems but not
            // Header.Items.
            BoxItems = new ObservableCollection<BoxItem>(header.Items);
            BoxItemCount = header.Items.Count;
            IgnoredItemsCount = header.IgnoredItemsCount;
            Total = header.Total;
            Subtotal = header.Subtotal;
            ShippingCost = header.ShippingCost;

            // Any count above zero hides the empty info; zero shows the same empty-box info that
            // RemoveComic uses.
            if (boxItemCount > 0)
                EmptyInfoToShow = null;
            else
                EmptyInfoToShow = new EmptyInfo()
                {
                    Title = Strings.Strings.BoxIsEmpty,
                    Message = Strings.Strings.UndoToResetBox,
                    Image = null
                };

            // The undo zone's visibility comes only from the header; removals and undo do not
            // change it.
            ShowUndoZone = header.CanUndoRemovedComics;
        }

        /// <summary>
        /// Returns null when the local list holds the same Ids as Header.Items. If the counts
        /// differ, it returns new contents at once; with equal counts, each local Id is looked up
        /// in Header.Items. For example, header items 1,2,3 with local 1,2 or local 1,2,4 give new
        /// contents, while local 3,1,2 gives null because order is not compared.
        /// </summary>
        BoxOrderResponse BoxContentsChanged()
        {
            BoxOrderResponse emptyResponse = null;

            if(boxItems.Count != header.Items.Count)
                return NewBoxContents();
            else
            {
                foreach(BoxItem boxItem in boxItems)
                {
                    if(header.Items.FirstOrDefault(item => item.Id == boxItem.Id) == null)
                    {
                        return NewBoxContents();  
                    }
                }
            }            

            return emptyResponse;
        }

        BoxOrderResponse NewBoxContents()
        {
            // Passes the live BoxItems collection together with the current count and prices.
            return new BoxOrderResponse()
            {
                BoxItems = boxItems,
                IgnoredItemsCount = ignoredItemsCount,
                Total = total,
                Subtotal = subtotal,
                ShippingCost = shippingCost
            };
        }
    }
}
