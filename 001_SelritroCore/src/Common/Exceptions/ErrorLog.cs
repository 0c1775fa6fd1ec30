/*
 * Central error reporting in which a call can show the user a dialog and can send an exception to
 * App Center Crashes, independently of each other. A dialog appears only when silentMode is false
 * and the message is non-empty. A report is sent only when registerAppCenter is true, so by
 * default nothing is reported.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Selritro.Core.Services;
using Xamarin.Forms;

namespace Selritro.Core.Common.Exceptions
{
    public static class ErrorLog
    {
        public static void RegisterError(string error, bool silentMode, string message, bool registerAppCenter = false)
        {
            if (!silentMode && !string.IsNullOrEmpty(message))
            {
                WarnUser(message);
            }

            if (registerAppCenter)
            {
                // The text is wrapped in a new Exception that is never thrown, so the report
                // carries the message but no stack trace.
                RegisterInAppCenter(new Exception(error));
            }
        }

        public static void RegisterException(Exception e, bool silentMode, string message, bool registerAppCenter = false)
        {
            if (!silentMode && !string.IsNullOrEmpty(message))
            {
                WarnUser(message);
            }

            if (registerAppCenter)
            {
                RegisterInAppCenter(e);
            }
        }

        /// <summary>
        /// Always silent: no dialog, only the optional report.
        /// </summary>
        public static void RegisterException(Exception e, bool registerAppCenter = false)
        {
            RegisterException(e, true, null, registerAppCenter);
        }

        public static void RegisterInAppCenter(Exception e, Dictionary<string, string> parameters = null)
        {
            try
            {
                // Any failure of the crash reporter itself is swallowed, so logging an error never
                // throws from here.
                Crashes.TrackError(e, parameters);
            }
            catch
            {}
        }

        private static void WarnUser(string message)
        {
            IDialogService dialogService = DependencyService.Get<IDialogService>();

            // The dialog is posted to the main thread and not awaited, so the caller continues
            // before it is shown or dismissed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await dialogService.ShowDialogAsync("Selritro", message, Core.Strings.Strings.Ok);
            });
        }
    }
}
