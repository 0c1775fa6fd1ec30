/*
 * Shows a bank authentication web page and reports its outcome to other code through the
 * "scaresponse" MessagingCenter message. Page-load callbacks set the title and end the busy state.
 * A response string from the page is deserialized into paymentResult, then the page is popped and
 * the result is sent. Leaving the page with no result sends null instead.
 */
using Selritro.Core.Models;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Newtonsoft.Json;
using System;
using Selritro.Core.Strings;
using System.Threading.Tasks;

namespace Selritro.Core.ViewModel
{
    public class ScaAuthenticationViewModel : ViewModelBase
    {
        private string url;
        /// <summary>
        /// Stays null until a response arrives; CanGoBack uses it to tell a cancelled
        /// authentication from a finished one.
        /// </summary>
        private ScaAuthenticationResult paymentResult;

        public string Url
        {
            get => url;

            set
            {
                url = value;
                RaisePropertyChanged(nameof(Url));
            }
        }

        public Command<string> ScaResponseCommand { get; private set; }
        public Command<string> PageLoadCommand { get; private set; }

        public ScaAuthenticationViewModel()
        {
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            this.ScaResponseCommand = new Command<string>(rate => ScaResponseCommandExecute(rate));
            this.PageLoadCommand = new Command<string>(title => PageLoadCommandExecute(title));
        }

        /// <summary>
        /// After a response, paymentResult is already set when the page is popped, so no second,
        /// null message goes out.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            if(paymentResult == null)
            {
                //Cancel payment
                MessagingCenter.Send(this, "scaresponse", (ScaAuthenticationResult)null);
            }
            return base.CanGoBack();
        }


        /// <summary>
        /// Resets the page to its connecting state so a reused view model starts busy and with no
        /// earlier result.
        /// </summary>
        public override void ClearBindingContext()
        {
            Title = Strings.Strings.ConnectingToYourBank;
            IsBusy = true;
            paymentResult = null;
            base.ClearBindingContext();
        }

        private void PageLoadCommandExecute(string title)
        {
            Device.BeginInvokeOnMainThread(() => {
                IsBusy = false;
                Title = title;
            });
        }

        private void ScaResponseCommandExecute(string data)
        {
            paymentResult = JsonConvert.DeserializeObject<ScaAuthenticationResult>(data);

            Device.BeginInvokeOnMainThread(async () => {
                await NavigationService.PopAsync();
                await Task.Delay(200);
                // The result is sent 200 ms after the pop completes, not before the page is
                // removed.
                MessagingCenter.Send(this, "scaresponse", paymentResult);
            });
        }
    }
}
