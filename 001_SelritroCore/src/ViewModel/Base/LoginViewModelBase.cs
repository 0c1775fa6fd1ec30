/*
 * Shared sign-in and sign-up logic for login screens, using email, Facebook and Apple. Every route
 * ends in the private SignIn. SignIn toggles a busy flag, calls WebApiProvider.LoginAsync, and on
 * success runs OnLoginSuccess, which fetches and stores the user before resetting navigation to
 * Discover. An Invalid result is left to the caller: sign-in methods show an error dialog, while
 * sign-up methods open RegisterViewModel with the provider data. Facebook flows use their own busy
 * flag, IsLoggingInWithFacebook, instead of IsBusy, and SetIsBusy picks which of the two flags to
 * set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel.Base
{
	public class LoginViewModelBase : ViewModelBase
	{
		#region Private Properties

		/// <summary>
		/// Resolved once in the constructor and never reassigned.
		/// </summary>
		private readonly ISettingsService settingsService;
		private readonly IFirebaseAnalyticService firebaseAnalyticsService;
		private readonly IMailboxService mailboxService;
		private readonly INotificationService notificationService;
		private readonly IAppleSignInService appleSignInService;
		private readonly IFacebookService facebookService;

		#endregion

		#region Public Properties

		private bool isLoggingInWithFacebook;
		/// <summary>
		/// Busy indicator for Facebook flows only. SetIsBusy sets it in place of IsBusy, and
		/// ClearBindingContext resets it.
		/// </summary>
		public bool IsLoggingInWithFacebook
		{
			get
			{
				return isLoggingInWithFacebook;
			}
			private set
			{
				isLoggingInWithFacebook = value;
				RaisePropertyChanged("IsLoggingInWithFacebook");
			}
		}

		/// <summary>
		/// Read from the Apple service on every get. No change notification is raised for it.
		/// </summary>
		public bool IsAppleSignInAvailable
		{
			get
			{
				return appleSignInService.IsAvailable;
			}
		}

		#endregion

		#region Protected Properties

		protected IDialogService DialogService { get; }

		#endregion

		#region Constructor

		public LoginViewModelBase()
		{
			DialogService = DependencyService.Get<IDialogService>();
			settingsService = DependencyService.Get<ISettingsService>();
			firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
			notificationService = DependencyService.Get<INotificationService>();
			mailboxService = DependencyService.Get<IMailboxService>();
			appleSignInService = DependencyService.Get<IAppleSignInService>();
			facebookService = DependencyService.Get<IFacebookService>();
		}

		#endregion

		#region ViewModelBase implementation

		/// <summary>
		/// Resets both flags that SetIsBusy may have left set.
		/// </summary>
		public override void ClearBindingContext()
		{
			// clear some observable variables
			IsBusy = false;
			IsLoggingInWithFacebook = false;
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// SignIn already shows a dialog for every failure except Invalid, so this method handles
		/// only Invalid. Each failed login therefore produces exactly one dialog.
		/// </summary>
		protected async Task SignInWithUsername(string username, string password)
		{
			var result = await SignIn(LoginType.Email, username, password);

			if (result == LoginResponse.Invalid)
			{
				await ShowErrorMessage(result, LoginType.Email);
			}
		}

		protected async Task SignInWithFacebook()
		{
			// A null, empty or whitespace token ends the method with no sign-in and no message.
			var tokenResult = await facebookService.DoFacebookLoginAsync();

			if (!string.IsNullOrWhiteSpace(tokenResult))
			{
				var signInResult = await SignIn(LoginType.Facebook, string.Empty, tokenResult);

				if (signInResult == LoginResponse.Invalid)
				{
					await ShowErrorMessage(signInResult, LoginType.Facebook);
				}
			}
		}
		/// <summary>
		/// The result is ignored. Non-Invalid failures are still shown by SignIn, but an Invalid
		/// result shows nothing.
		/// </summary>
		protected async Task SignInWithFacebook(string token)
		{
			await SignIn(LoginType.Facebook, string.Empty, token);
		}

		/// <summary>
		/// Sets the Facebook busy flag before the Facebook prompt opens. An Invalid login is
		/// treated as "no account yet", so the token is handed to RegisterViewModel. SignIn has
		/// already cleared the flag on that path.
		/// </summary>
		protected async Task SignUpWithFacebook()
		{
			// show loading screen
			SetIsBusy(true, true);

			await ExecuteInternetBoundWithoutIsBusyAsync(async delegate
			{

				var tokenResult = await facebookService.DoFacebookLoginAsync();

				if (!string.IsNullOrWhiteSpace(tokenResult))
				{
					var loginResult = await SignIn(LoginType.Facebook, string.Empty, tokenResult);

					if (loginResult == LoginResponse.Invalid)
					{
						// go to register
						await NavigationService.PushAsync<RegisterViewModel>(delegate (RegisterViewModel vm)
						{
							vm.Initialize(tokenResult);
						});
					}
				}
				else
				{
					// Runs on the main thread because the bound flag changes after an await.
					// Without this reset the Facebook indicator would stay on when no token came
					// back.
					Device.BeginInvokeOnMainThread(() => SetIsBusy(false, true));
				}

			});
		}

		/// <summary>
		/// A null Apple result ends the method silently. A stored account with the same UserId
		/// fills in Name, Surname and Email, keeping the fresh value only where the stored one is
		/// null. For example, stored Name "Ana" plus fresh Name null gives "Ana". Otherwise the
		/// fresh account overwrites whatever is stored under SETTING_APPLE_SIGNIN_DATA.
		/// </summary>
		protected async Task SignInWithApple()
		{
			var tokenResult = await appleSignInService.SignInAsync();

			if (tokenResult != null)
			{
				// apple only send user data in first signin, not more calls
				var savedData = settingsService.SecureStoreRead<AppleAccount>(CommonSettings.SETTING_APPLE_SIGNIN_DATA);

				if (savedData != null && savedData.UserId == tokenResult.UserId)
				{
					// merge with new data, overwritting new
					tokenResult.Name = savedData.Name ?? tokenResult.Name;
					tokenResult.Surname = savedData.Surname ?? tokenResult.Surname;
					tokenResult.Email = savedData.Email ?? tokenResult.Email;
				}
				else
				{
					// save result
					settingsService.SecureStoreSave<AppleAccount>(CommonSettings.SETTING_APPLE_SIGNIN_DATA, tokenResult);
				}

				// The Apple UserId is sent in the password argument, with an empty username.
				var signInResult = await SignIn(LoginType.Apple, string.Empty, tokenResult.UserId);

				if (signInResult == LoginResponse.Invalid)
				{
					await ShowErrorMessage(signInResult, LoginType.Apple);
				}
			}
		}
		/// <summary>
		/// Same contract as the Facebook token overload: an Invalid result shows no message.
		/// </summary>
		protected async Task SignInWithApple(string appleUserId)
		{
			await SignIn(LoginType.Apple, string.Empty, appleUserId);
		}

		/// <summary>
		/// Identical to SignInWithApple up to the login call. Here an Invalid result opens
		/// RegisterViewModel with the merged account instead of showing an error.
		/// </summary>
		protected async Task SignUpWithApple()
		{
			var tokenResult = await appleSignInService.SignInAsync();

			if (tokenResult != null)
			{
				// apple only send user data in first signin, not more calls
				var savedData = settingsService.SecureStoreRead<AppleAccount>(CommonSettings.SETTING_APPLE_SIGNIN_DATA);

				if (savedData != null && savedData.UserId == tokenResult.UserId)
				{
					// merge with new data, overwritting new
					tokenResult.Name = savedData.Name ?? tokenResult.Name;
					tokenResult.Surname = savedData.Surname ?? tokenResult.Surname;
					tokenResult.Email = savedData.Email ?? tokenResult.Email;
				}
				else
				{
					// save result
					settingsService.SecureStoreSave<AppleAccount>(CommonSettings.SETTING_APPLE_SIGNIN_DATA, tokenResult);
				}

				var signInResult = await SignIn(LoginType.Apple, string.Empty, tokenResult.UserId);

				if (signInResult == LoginResponse.Invalid)
				{
					// go to register
					await NavigationService.PushAsync<RegisterViewModel>(delegate (RegisterViewModel vm)
					{
						vm.Initialize(tokenResult);
					});
				}
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The result starts as Invalid and is returned unchanged if the delegate never assigns it.
		/// Succeed navigates, or shows a dialog if the user data cannot be loaded. Every other
		/// result clears the busy flag here. Non-Invalid failures are shown here, and Invalid is
		/// left for the caller.
		/// </summary>
		private async Task<LoginResponse> SignIn(LoginType loginType, string username, string password)
		{
			// show loading screen
			SetIsBusy(true, loginType == LoginType.Facebook);

			var loginResponse = LoginResponse.Invalid;

			await ExecuteInternetBoundWithoutIsBusyAsync(async delegate
			{
				loginResponse = await WebApiProvider.LoginAsync(loginType, username, password);

				if (loginResponse == LoginResponse.Succeed)
				{
					// On a successful navigation the busy flag is left set.
					if (await OnLoginSuccess())
					{
						// navigate to discover
						NavigationService.ResetToDiscover();
					}
					else
					{
						// show error
						SetIsBusy(false, loginType == LoginType.Facebook);
						// Reached when the login succeeded but OnLoginSuccess found no user data.
						await DialogService.ShowDialogAsync(Strings.Strings.Selritro, Strings.Strings.SHIELDISUnderActtack, Strings.Strings.Ok);
					}
				}
				else
				{
					SetIsBusy(false, loginType == LoginType.Facebook);

					if (loginResponse != LoginResponse.Invalid)
					{
						await ShowErrorMessage(loginResponse, loginType);
					}
				}
			});

			return loginResponse;
		}

		/// <summary>
		/// Returns false only when GetMeAsync yields no user. A null or empty NewUser in the stored
		/// login data logs a Login event; any other value logs SignUp. On success it saves the user
		/// to secure storage and CommonSettings, posts UPDATED_USER_DATA to the mailbox, and then
		/// asks for consent on iOS or subscribes to notifications on other platforms.
		/// </summary>
		private async Task<bool> OnLoginSuccess()
		{
			var loginData = settingsService.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA);

			// log analytics event for login or sign up
			firebaseAnalyticsService.LogEvent(string.IsNullOrEmpty(loginData.NewUser) ? FirebaseAnalyticsEvents.Login : FirebaseAnalyticsEvents.SignUp, null);

			UserLogged userData = null;

			// get user data
			await ExecuteInternetBoundWithoutIsBusyAsync(async delegate
			{
				userData = await WebApiProvider.GetMeAsync();

			});

			if (userData != null)
			{
				// avatar + cache
				if (userData.Avatar != null)
				{
					// Appends "?v=" and a new 32-character hex GUID. The avatar address therefore
					// differs on every login, so an image cache fetches it again.
					userData.Avatar += "?v=" + Guid.NewGuid().ToString("N");
				}

				// save data in storage
				settingsService.SecureStoreSave<UserLogged>(CommonSettings.SETTING_USER_DATA, userData);

				// set value in common settings
				CommonSettings.CurrentUserLogged = userData;
				CommonSettings.LoginData = loginData;

				// notifict mailbox
				mailboxService.Add("UPDATED_USER_DATA", true);

				if (Device.RuntimePlatform == Device.iOS)
				{
					DependencyService.Get<IConsentService>().AskUserForPermissions();
				}
				else
				{
					// subscribe to fire base
					var nsTags = new List<string> { string.Format("USERID_{0}", userData.Id) };
					// Subscribe runs on a thread-pool thread through Task.Run. For a user with Id
					// 42 the single tag is "USERID_42".
					await ExecuteInternetBoundWithoutIsBusyAsync(async delegate
					{
						await Task.Run(() =>
						{
							notificationService.Subscribe(nsTags);
						});
					});
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The title and message default to Oooops and SHIELDISUnderActtack. Those defaults are
		/// used for every response other than Invalid and ServerUnavailable. Invalid picks its
		/// message by login type, and ServerUnavailable shows the maintenance text with an empty
		/// title.
		/// </summary>
		private async Task ShowErrorMessage(LoginResponse response, LoginType loginMode)
		{
			var title = Strings.Strings.Oooops;
			var message = Strings.Strings.SHIELDISUnderActtack;

			switch (response)
			{
				case LoginResponse.Invalid:
					switch (loginMode)
					{
						case LoginType.Facebook:
							message = Strings.Strings.FacebookLoginError;
							break;
						case LoginType.Apple:
							message = Strings.Strings.AppleLoginError;
							break;
						default:
							message = Strings.Strings.LoginError;
							break;
					}
					break;

				case LoginResponse.ServerUnavailable:
					title = string.Empty;
					message = Strings.Strings.ServerMaintenanceErrorDescription;
					break;
			}

			await DialogService.ShowDialogAsync(title, message, Strings.Strings.Ok);
		}

		/// <summary>
		/// Set and clear calls must pass the same useFacebook value, or the other flag stays set.
		/// SignIn derives it from loginType == Facebook, and SignUpWithFacebook passes true on both
		/// sides.
		/// </summary>
		private void SetIsBusy(bool busy, bool useFacebook)
		{
			if (useFacebook)
			{
				IsLoggingInWithFacebook = busy;
			}
			else
			{
				IsBusy = busy;
			}
		}

		#endregion
	}
}
