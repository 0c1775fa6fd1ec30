/*
 * Shows the payment method used for a box and lets the user change it. Assigning CurrentMethod
 * parses its mode and description into CurrentType and LastCardDigits, which together drive the
 * PaymentDescription text. UpdatePaymentMethodCommand opens UpdateBoxPaymentViewModel modally and
 * listens once for the method it sends back. When this page is left, CanGoBack broadcasts the
 * current method to other listeners.
 */
using System;
using Selritro.Core.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.ViewModel
{
    public class BoxPaymentMethodViewModel : ViewModelBase
    {
        /// <summary>
        /// Must be non-null when assigned, because ExtractPaymentInfo reads its IdMode and
        /// Description straight away.
        /// </summary>
        UserPayment currentMethod;
        PaymentType currentType;
        string lastCardDigits;
        /// <summary>
        /// Passed to the update page as TryPayment.
        /// </summary>
        bool hasPaymentError;

        public BoxPaymentMethodViewModel() : base()
        {
            InitializeCommands();
        }

        public UserPayment CurrentMethod
        {
            get
            {
                return currentMethod;
            }
            set
            {
                // The field is set before ExtractPaymentInfo runs because that method reads it;
                // CurrentMethod is announced after the derived values.
                currentMethod = value;

                ExtractPaymentInfo();

                RaisePropertyChanged("CurrentMethod");
            }
        }

        public PaymentType CurrentType
        {
            get
            {
                return currentType;
            }
            set
            {
                currentType = value;
                RaisePropertyChanged("CurrentType");
                RaisePropertyChanged("PaymentDescription");
            }
        }

        public string LastCardDigits
        {
            get
            {
                return lastCardDigits;
            }
            set
            {
                lastCardDigits = value;
                RaisePropertyChanged("LastCardDigits");
                RaisePropertyChanged("PaymentDescription");
            }
        }

        public bool HasPaymentError
        {
            get
            {
                return hasPaymentError;
            }
            set
            {
                hasPaymentError = value;
                RaisePropertyChanged("HasPaymentError");
            }
        }

        /// <summary>
        /// Rebuilt on every read. PayPal gives one span; any other type gives the card word and
        /// brand, then the last digits in bold. For example, Visa with digits 1234 gives the Card
        /// string, the Visa string, then a bold "1234". An unknown type repeats the Card string as
        /// the brand.
        /// </summary>
        public FormattedString PaymentDescription
        {
            get {

                FormattedString formattedString = new FormattedString();

                if(currentType == PaymentType.Paypal)
                    formattedString.Spans.Add(new Span()
                    {
                        Text = Strings.Strings.Paypal,
                        ForegroundColor = (Color)Application.Current.Resources["DefaultText"]
                    });
                else {

                    string typeText;

                    if (currentType == PaymentType.Visa)
                        typeText = Strings.Strings.Visa;
                    else if (currentType == PaymentType.MasterCard)
                        typeText = Strings.Strings.MasterCard;
                    else if (currentType == PaymentType.AmericanExpress)
                        typeText = Strings.Strings.AmericanExpress;
                    else
                        typeText = Strings.Strings.Card;

                    formattedString.Spans.Add(new Span()
                    {
                        Text = Strings.Strings.Card + " " + typeText + " ",
                        ForegroundColor = (Color)Application.Current.Resources["DefaultText"]
                    });

                    formattedString.Spans.Add(new Span()
                    {
                        Text = lastCardDigits,
                        ForegroundColor = (Color)Application.Current.Resources["DefaultText"],
                        FontAttributes = FontAttributes.Bold,
                    });
                }

                return formattedString;
            }
        }


        public Command UpdatePaymentMethodCommand { get; private set; }

        /// <summary>
        /// Always allows leaving, and sends the current method under "updatePayment" even when it
        /// is unchanged.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            MessagingCenter.Send<BoxPaymentMethodViewModel, UserPayment>(this, "updatePayment", currentMethod);

            return Task.FromResult(true);
        }

        void InitializeCommands()
        {
            UpdatePaymentMethodCommand = new Command(async() => await UpdatePaymentMethodCommandExecute());
        }

        async Task UpdatePaymentMethodCommandExecute()
        {
            // IsSilentlyBusy makes repeated taps do nothing while the modal push is awaited.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Subscribed before the push so the reply is not missed. The handler unsubscribes
                // itself after the first message, and a null method keeps the current one.
                MessagingCenter.Subscribe<UpdateBoxPaymentViewModel, UserPayment>(this, "updatePayment", (sender, newPaymentMethod) =>
                {
                    if (newPaymentMethod != null)
                        CurrentMethod = newPaymentMethod;

                    MessagingCenter.Unsubscribe<UpdateBoxPaymentViewModel, UserPayment>(this, "updatePayment");
                });

                // Before it is shown, the update page is given the current mode and whether the
                // last payment failed.
                await NavigationService.PushModalAsync<UpdateBoxPaymentViewModel>((vm) =>
                {
                    vm.ActualMethod = currentMethod.IdMode;
                    vm.TryPayment = hasPaymentError;
                });

                // Cleared when the awaited push returns.
                IsSilentlyBusy = false;
            }
        }

        void ExtractPaymentInfo()
        {
            // PayPal sets only the type; LastCardDigits is left as it was.
            if(currentMethod.IdMode == PaymentMode.Paypal)
            {
                // Goes through the property so CurrentType and PaymentDescription are announced.
                CurrentType = PaymentType.Paypal;
            }
            else
            {
                // The brand is chosen by looking for each brand string inside Description; if none
                // is found, CurrentType keeps its previous value.
                if (currentMethod.Description.Contains(Strings.Strings.Visa))
                    CurrentType = PaymentType.Visa;
                else if (currentMethod.Description.Contains(Strings.Strings.MasterCard))
                    CurrentType = PaymentType.MasterCard;
                else if (currentMethod.Description.Contains(Strings.Strings.AmericanExpress))
                    CurrentType = PaymentType.AmericanExpress;

                // Regex.Match returns the first run of four digits, so a description containing
                // "1234" yields "1234". With no such run, Captures is empty and LastCardDigits
                // stays unchanged.
                Match matchResult = Regex.Match(currentMethod.Description, @"[0-9]{4}");

                // Every capture of this pattern is exactly four characters long, so the first
                // capture is taken.
                for(var count=0;count<matchResult.Captures.Count;count++)
                {
                    if(matchResult.Captures[count].Length == 4)
                    {
                        LastCardDigits = matchResult.Captures[count].Value;
                        break;
                    }
                }
            }
        }
    }
}
