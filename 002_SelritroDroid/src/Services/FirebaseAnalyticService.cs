/*
 * Wraps Firebase Analytics so events are logged with string parameters packed into an Android
 * Bundle. Either constructor fetches the Firebase instance; the parameterless one skips it while
 * the app state string is blank, and LogEvent then does nothing because the instance stays null.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Firebase.Analytics;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Xamarin.Essentials;

namespace Selritro.Droid.Services
{
    public class FirebaseAnalyticService : IFirebaseAnalyticService
    {
        private FirebaseAnalytics firebaseAnalytics;

        public FirebaseAnalyticService()
        {
            if (string.IsNullOrWhiteSpace(CommonSettings.AppStateString))
                return;
            firebaseAnalytics = FirebaseAnalytics.GetInstance(Platform.CurrentActivity);
        }

        public FirebaseAnalyticService(Context context)
        {
            firebaseAnalytics = FirebaseAnalytics.GetInstance(context);
        }

        public void LogEvent(string eventName, IDictionary<string, string> parameters)
        {
            Bundle bundle = null;
            // Null parameters log the event with no bundle; otherwise each key and value is stored
            // as a string.
            if (parameters != null)
            {
                bundle = new Bundle();
                foreach (var item in parameters)
                {
                    bundle.PutString(item.Key, item.Value);
                }
            }
            firebaseAnalytics?.LogEvent(eventName, bundle);
        }
    }
}
