/*
 * Lets a pushed text editor hand one string back to whichever subscriber listens on
 * EDIT_LARGE_TEXT_MESSAGE through MessagingCenter. DoneCommand sends the typed text and then pops
 * the page. Going back sends null instead, so a subscriber can tell a cancel from a finished edit.
 * ClearBindingContext resets the fields for reuse and restores MaxLength to 1000.
 */
using System.Threading.Tasks;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class EditLargeTextViewModel : ViewModelBase
    {
        /// <summary>
        /// Subscribers must register with this same key and a string argument to receive the
        /// result.
        /// </summary>
        public const string EDIT_LARGE_TEXT_MESSAGE = "editLargeText";

        public int MaxLength { get; set; } = 1000;

        public EditLargeTextViewModel()
        {
            InitializeCommands();
        }

        public string Placeholder { get; set; }

        public string DefaultText { get; set; }

        public Command<string> DoneCommand { get; private set; }

        private void InitializeCommands()
        {
            DoneCommand = new Command<string>(async (t) => { await DoneCommandExecute(t); });
        }

        public override void ClearBindingContext()
        {
            ForceLoad = true;
            DefaultText = null;
            Placeholder = null;
            MaxLength = 1000;
        }

        public override Task<bool> CanGoBack()
        {
            // The cast picks the string-typed Send overload so that the null payload reaches
            // subscribers registered for a string argument.
            MessagingCenter.Send(this, EDIT_LARGE_TEXT_MESSAGE, (string)null);

            return Task.FromResult(true);
        }


        private async Task DoneCommandExecute(string text)
        {
            // The result is sent before popping, so the subscriber receives it while this page is
            // still on the stack.
            MessagingCenter.Send(this, EDIT_LARGE_TEXT_MESSAGE, text);

            await NavigationService.PopAsync();
        }
    }
}
