using System.Threading.Tasks;
using Selritro.Core.Common;

namespace Selritro.Core.Services
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows an alert dialog to the user.
        /// </summary>
        /// <param name="title">Title for the alert dialog.</param>
        /// <param name="message">Message for the alert dialog.</param>
        /// <param name="cancel">Text to display for the cancel button.</param>
        /// <returns>Task</returns>
        Task ShowDialogAsync(string title, string message, string cancel);

        /// <summary>
        /// Shows an alert dialog to the user with advanced options.
        /// </summary>
        /// <param name="title">Title for the alert dialog.</param>
        /// <param name="message">Message for the alert dialog.</param>
        /// <param name="button">Type of buttons to display.</param>
        /// <param name="OkString">Text to display for the Ok button.</param>
        /// <param name="YesString">Text to display for the Yes button.</param>
        /// <param name="NoString">Text to display for the No button.</param>
        /// <param name="CancelString">Text to display for the Cancel button.</param>
        /// <returns>Task for button pressed.</returns>
        Task<CommonEnums.MessageBoxResult> ShowExtendedDialogAsync(string title, string message, CommonEnums.MessageBoxButton button, string OkString = "OK", string YesString = "Yes", string NoString = "No", string CancelString = "Cancel");

        /// <summary>
        /// Adds CancelDialogString on top of ShowExtendedDialogAsync's button texts. It is a
        /// separate label from CancelString, so the two can be set independently.
        /// </summary>
        Task<CommonEnums.MessageBoxResult> ShowCancelableDialogAsync(
            string title,
            string message,
            CommonEnums.MessageBoxButton button,
            string OkString = "OK",
            string YesString = "Yes",
            string NoString = "No",
            string CancelString = "Cancel",
            string CancelDialogString = "Cancel");
    }
}
