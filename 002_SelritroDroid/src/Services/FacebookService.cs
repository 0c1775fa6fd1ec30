/*
 * Wraps the Facebook SDK's callback-based Android login in a task that resolves to an access token
 * string. A generic adapter forwards the SDK's cancel, error and success notifications to
 * delegates. Each login call creates a fresh callback manager, registers the adapter, logs out any
 * current session and then starts a read-permission login from the current activity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Org.Json;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Xamarin.Essentials;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace Selritro.Droid.Services
{
    public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
    {
        public Action HandleCancel { get; set; }
        public Action<FacebookException> HandleError { get; set; }
        public Action<TResult> HandleSuccess { get; set; }

        public void OnCancel() => HandleCancel?.Invoke();

        public void OnError(FacebookException error) => HandleError?.Invoke(error);

        /// <summary>
        /// The SDK hands back a plain Java object, so it is cast through the Java bridge to the
        /// expected result type before reaching the delegate.
        /// </summary>
        public void OnSuccess(Java.Lang.Object result) => HandleSuccess?.Invoke(result.JavaCast<TResult>());
    }

    public class FacebookService : IFacebookService
    {
        /// <summary>
        /// Public and static so code outside this class can reach the manager the callback was
        /// registered with; each login call replaces it.
        /// </summary>
        public static ICallbackManager CallbackManager;

        public Task<string> DoFacebookLoginAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<string>();

            CallbackManager = CallbackManagerFactory.Create();

            var callback = new FacebookCallback<LoginResult>
            {
                HandleSuccess = loginResult =>
                {                    
                    // The token is only passed on if the email permission was granted in this
                    // login, compared without regard to case; otherwise the result is an empty
                    // string.
                    var gotEmail = false;
                    foreach (var permission in loginResult.RecentlyGrantedPermissions)
                    {
                        if (permission.ToLower() == "email")
                        {
                            gotEmail = true;
                        }
                    }

                    var accesToken = string.Empty;
                    if (gotEmail)
                    {
                        accesToken = loginResult.AccessToken.Token;
                    }
                    taskCompletionSource.TrySetResult(accesToken);
                },
                HandleCancel = () =>
                {
                    // Cancel and error both resolve to an empty string, the same as a login
                    // without email, so callers cannot tell these cases apart.
                    taskCompletionSource.TrySetResult(string.Empty);
                },
                HandleError = loginError =>
                {
                    taskCompletionSource.TrySetResult(string.Empty);
                }
            };

            LoginManager.Instance.RegisterCallback(CallbackManager, callback);
            LoginManager.Instance.SetLoginBehavior(LoginBehavior.NativeWithFallback);

            // Logging out first makes the following call start a fresh login; any failure while
            // logging out is ignored.
            if (AccessToken.CurrentAccessToken != null)
            {
                try
                {
                    LoginManager.Instance.LogOut();
                }
                catch
                {
                }
            }

            // Returns immediately, and the task completes later when the SDK invokes one of the
            // callback's handlers.
            LoginManager.Instance.LogInWithReadPermissions(Platform.CurrentActivity, CommonSettings.FACEBOOK_READ_PERMISSIONS);

            return taskCompletionSource.Task;
        }
    }
}
