/*
 * Shows modal Android alert dialogs on the current activity and returns tasks that complete with
 * the button the user pressed. Each method builds its own TaskCompletionSource, wires one handler
 * per button to a result, and returns the task before any click happens. The dialogs cannot be
 * dismissed by tapping outside or pressing back, so only a button completes the task. When no
 * activity is available or it is finishing, no dialog is built and an analytics event carrying the
 * app state is logged through a new FirebaseAnalyticService.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Selritro.Droid.Services
{
    /// <summary>
    /// Derives from Page, but every method here works only through the Android AlertDialog builder.
    /// </summary>
    public class DialogService : Page, IDialogService
    {
        /// <summary>
        /// Shows a single positive button labelled with the cancel text; pressing it completes the
        /// task with OK.
        /// </summary>
        public Task ShowDialogAsync(string title, string message, string cancel)
        {
            var tcs = new TaskCompletionSource<CommonEnums.MessageBoxResult>();

            // Showing a dialog on a missing or finishing activity fails with a bad window token,
            // so both conditions are checked first.
            if (Platform.CurrentActivity != null && !Platform.CurrentActivity.IsFinishing)
            {
                var builder = new AlertDialog.Builder(Platform.CurrentActivity);
                builder.SetTitle(title)
                       .SetMessage(message)
                       .SetCancelable(false);

                // SetResult rather than TrySetResult is enough because the dialog closes after its
                // one click, so each handler runs at most once.
                builder.SetPositiveButton(cancel, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.OK));

                builder.Create().Show();
            }
            else
            {
                ReportBadToken();
            }

            return tcs.Task;
        }

        #region MessageDialogs
        /// <summary>
        /// Maps the button option onto dialog slots: OK, Yes and the first half of each pair use
        /// the positive slot, Cancel and No the negative one, and each click completes the task
        /// with the matching result.
        /// </summary>
        public Task<CommonEnums.MessageBoxResult> ShowExtendedDialogAsync(string title, string message, CommonEnums.MessageBoxButton button,
            string OkString = "OK", string YesString = "Yes", string NoString = "No", string CancelString = "Cancel")
        {
            var tcs = new TaskCompletionSource<CommonEnums.MessageBoxResult>();

            if (Platform.CurrentActivity != null && !Platform.CurrentActivity.IsFinishing)
            {
                var builder = new AlertDialog.Builder(Platform.CurrentActivity);
                builder.SetTitle(title)
                       .SetMessage(message)
                       .SetCancelable(false); // Users are not allow to dismiss the dialog clicking outside the bounds of the dialog

                // Example: OKCancel shows OkString and CancelString and completes with OK or
                // Cancel; any value not listed falls through to the YesNo layout.
                switch (button)
                {
                    case CommonEnums.MessageBoxButton.OK:
                        builder.SetPositiveButton(OkString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.OK));
                        break;
                    case CommonEnums.MessageBoxButton.Cancel:
                        builder.SetNegativeButton(CancelString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Cancel));
                        break;
                    case CommonEnums.MessageBoxButton.OKCancel:
                        builder.SetPositiveButton(OkString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.OK));
                        builder.SetNegativeButton(CancelString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Cancel));
                        break;
                    case CommonEnums.MessageBoxButton.Yes:
                        builder.SetPositiveButton(YesString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Yes));
                        break;
                    case CommonEnums.MessageBoxButton.No:
                        builder.SetNegativeButton(NoString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.No));
                        break;
                    case CommonEnums.MessageBoxButton.YesNo:
                    default:
                        builder.SetPositiveButton(YesString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Yes));
                        builder.SetNegativeButton(NoString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.No));
                        break;
                }

                // The task stays pending until one of the wired buttons is clicked.
                builder.Create().Show();
            }
            else
            {
                ReportBadToken();
            }

            return tcs.Task;
        }

        /// <summary>
        /// Same button mapping as ShowExtendedDialogAsync, plus a neutral button that completes the
        /// task with None, so callers can tell backing out apart from a negative answer.
        /// </summary>
        public Task<CommonEnums.MessageBoxResult> ShowCancelableDialogAsync(string title, string message, CommonEnums.MessageBoxButton button,
            string OkString = "OK", string YesString = "Yes", string NoString = "No", string CancelString = "Cancel", string CancelDialogString = "Cancel")
        {
            var tcs = new TaskCompletionSource<CommonEnums.MessageBoxResult>();

            if (Platform.CurrentActivity != null && !Platform.CurrentActivity.IsFinishing)
            {
                var builder = new AlertDialog.Builder(Platform.CurrentActivity);
                builder.SetTitle(title)
                       .SetMessage(message)
                       .SetCancelable(false); // Users are not allow to dismiss the dialog clicking outside the bounds of the dialog

                switch (button)
                {
                    case CommonEnums.MessageBoxButton.OK:
                        builder.SetPositiveButton(OkString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.OK));
                        break;
                    case CommonEnums.MessageBoxButton.Cancel:
                        builder.SetNegativeButton(CancelString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Cancel));
                        break;
                    case CommonEnums.MessageBoxButton.OKCancel:
                        builder.SetPositiveButton(OkString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.OK));
                        builder.SetNegativeButton(CancelString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Cancel));
                        break;
                    case CommonEnums.MessageBoxButton.Yes:
                        builder.SetPositiveButton(YesString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Yes));
                        break;
                    case CommonEnums.MessageBoxButton.No:
                        builder.SetNegativeButton(NoString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.No));
                        break;
                    case CommonEnums.MessageBoxButton.YesNo:
                    default:
                        builder.SetPositiveButton(YesString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.Yes));
                        builder.SetNegativeButton(NoString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.No));
                        break;
                }

                // Added after the switch, so the neutral button appears for every button option.
                builder.SetNeutralButton(CancelDialogString, (s, args) => tcs.SetResult(CommonEnums.MessageBoxResult.None));

                builder.Create().Show();
            }
            else
            {
                ReportBadToken();
            }

            return tcs.Task;
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Analytic Event For capture the error of impossible to get the current activity
        /// Why? https://goo.gl/pLd9d5
        /// </summary>
        private void ReportBadToken()
        {
            // The app state is the only parameter sent, so the event records what state the app
            // was in when no activity could be used.
            var parameters = new Dictionary<string, string>();
            parameters.Add("AppState", CommonSettings.AppStateString);
            // Just log the event
            new FirebaseAnalyticService().LogEvent("Bug_BadToken", parameters);
        }
        #endregion
    }

}
