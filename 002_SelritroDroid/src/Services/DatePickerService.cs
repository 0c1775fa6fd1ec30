/*
 * Shows an Android date picker on the current activity and exposes the user's choice as a task: a
 * picked date completes it with that date, cancelling completes it with null. The month is passed
 * minus one because Android's picker counts months from zero. The pending source lives in a field
 * shared by Show and the cancel handler, so each Show call replaces it.
 */
using System.Threading.Tasks;
using Android.App;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Xamarin.Essentials;

namespace Selritro.Droid.Services
{
    public class DatePickerService : IDatePickerService
    {
        private TaskCompletionSource<System.DateTime?> tcs;

        public Task<System.DateTime?> Show(string title, System.DateTime date, string okString = "Ok", string cancelString = "Cancel", System.DateTime? minDate = null, System.DateTime? maxDate = null)
        {
            tcs = new TaskCompletionSource<System.DateTime?>();

            // Focus the dialog on the date passed to Show()
            DatePickerDialog _dialog = new DatePickerDialog(
                Platform.CurrentActivity,
                (o, e) =>
                {
                    _dialog = null;
                    if (tcs != null)
                    {
                        tcs.TrySetResult(e.Date);
                        // Clearing the field keeps a later cancel event from completing the task a
                        // second time.
                        tcs = null;
                    }
                },
                date.Year,
                date.Month - 1,
                date.Day);
            _dialog.SetCancelable(false);
            _dialog.CancelEvent += _dialog_CancelEvent;

            string title2 = null; // Need to do this because the method has a javadocs issue
            _dialog.SetTitle(title2); // Do not change to inline

            // MinValue plus 1969 years is 1970-01-01, so this is milliseconds since the Unix epoch
            // in UTC, e.g. 1970-01-02 00:00 UTC gives 86400000.
            if (minDate != null)
                _dialog.DatePicker.MinDate = (long)(minDate.Value.ToUniversalTime().Subtract(System.DateTime.MinValue.AddYears(1969)).TotalMilliseconds);
            if (maxDate != null)
                _dialog.DatePicker.MaxDate = (long)(maxDate.Value.ToUniversalTime().Subtract(System.DateTime.MinValue.AddYears(1969)).TotalMilliseconds);
            _dialog.Show();

            return tcs.Task;
        }

        private void _dialog_CancelEvent(object sender, System.EventArgs e)
        {
            if (tcs != null)
                tcs.TrySetResult(null);
        }
    }
}
