/*
 * Abstract base for Xamarin.Forms view models that resolves shared services through
 * DependencyService, exposes busy flags and layout sizes taken from CommonSettings, and builds
 * navigation commands lazily. Subclasses override the virtual lifecycle hooks (Preload, Load,
 * Postload, Refresh, NeedRefresh, CanGoBack), whose defaults do nothing or return fixed values.
 * Network work goes through ExecuteInternetBoundWithoutIsBusyAsync, which checks connectivity,
 * runs the operation and turns each caught exception into a registered error with a user message.
 * A failed token refresh or an HTTP 401 instead runs SignOutAndRequestLoginToUser, which clears
 * the stored login and resets navigation to startup. The two busy fields are shared state, and the
 * navigation commands and OpenUrl use them to ignore repeated taps.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.Exceptions;
using Selritro.Core.Common.Exceptions.CustomExceptions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Providers;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel.Base
{
	public abstract class ViewModelBase : BindableObject, IViewModel
	{
		/// <summary>
		/// Resolved once in the constructor and used by the sign-out and subscription helpers.
		/// </summary>
		private readonly ISettingsService settingsService;
		private readonly IBarCodeScanWithAdsService barCodeScanWithAdsService;

		private string title;
		private bool isBusy;
		private bool isSilentlyBusy;
		/// <summary>
		/// Starts as true, so a new view model reports that it must load until a caller clears it.
		/// </summary>
		private bool forceLoad = true;

		private Command openHamburgerMenuCommand;
		private Command goToSearchViewCommand;
		private Command goBackCommand;
		private Command goBackAndCloseModalsCommand;

		public event EventHandler ModelLoaded;

		public ViewModelBase()
		{
			this.WebApiProvider = DependencyService.Get<IWebApiProvider>();
			this.NavigationService = DependencyService.Get<INavigationService>();

			this.settingsService = DependencyService.Get<ISettingsService>();
			this.barCodeScanWithAdsService = DependencyService.Get<IBarCodeScanWithAdsService>();
		}

		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
				this.RaisePropertyChanged(nameof(Title));
			}
		}

		public bool FirstViewInStack { get; set; }

		public bool IsBusy
		{
			get
			{
				// Reads true when either flag is set, but only assigning IsBusy raises
				// PropertyChanged. Example: with isBusy false, setting IsSilentlyBusy true makes
				// this read true with no notification, so a bound indicator does not appear for
				// silent work.
				return this.isSilentlyBusy || this.isBusy;
			}

			set
			{
				this.isBusy = value;
				this.RaisePropertyChanged(nameof(IsBusy));
			}
		}

		public bool IsSilentlyBusy
		{
			get
			{
				// Also includes isBusy, so OpenUrl does nothing while a visible load is running.
				return this.isSilentlyBusy || this.isBusy;
			}
			set
			{
				this.isSilentlyBusy = value;
			}
		}

		public bool ForceLoad
		{
			get
			{
				return this.forceLoad;
			}
			set
			{
				this.forceLoad = value;
				this.RaisePropertyChanged(nameof(ForceLoad));
			}
		}

		public UserLogged CurrentUserLogged => CommonSettings.CurrentUserLogged;

		public GridLength NavigationHeight => new GridLength(CommonSettings.NavigationBarHeight);

		public Thickness NavigationBarSafeSpace => new Thickness(0, CommonSettings.NavigationBarHeight, 0, 0);

		public GridLength TopSafeSpace => new GridLength(CommonSettings.TopSafeSpace);

		public GridLength BottomSafeSpace => new GridLength(CommonSettings.BottomSafeSpace);

		protected INavigationService NavigationService { get; }

		protected IWebApiProvider WebApiProvider { get; }

		/// <summary>
		/// The ?? caches the first Command, so every binding gets the same instance.
		/// </summary>
		public Command GoToSearchViewCommand =>
			this.goToSearchViewCommand ??
			(this.goToSearchViewCommand = new Command(
				async (_) =>
				{
					// This checks the field rather than the property, so a visible isBusy load
					// does not block the push. The flag is set before the push and cleared after
					// it, so taps during the push are ignored.
					if (!this.isSilentlyBusy)
					{
						this.isSilentlyBusy = true;
						await this.NavigationService.PushAsync<SearchViewModel>();
						this.isSilentlyBusy = false;
					}
				}));

		public Command OpenHamburgerMenuCommand =>
			this.openHamburgerMenuCommand ??
			(this.openHamburgerMenuCommand = new Command(
				(_) =>
				{
					if (!this.isSilentlyBusy)
					{
						// Does nothing unless the main page is a MasterDetailPage.
						if (Application.Current.MainPage is MasterDetailPage mp)
						{
							mp.IsPresented = true;
						}
					}
				}));

		public Command GoBackCommand =>
			this.goBackCommand ??
			(this.goBackCommand = new Command(async () => await GoBack()));

		public Command GoBackAndCloseModalsCommand =>
			this.goBackAndCloseModalsCommand ??
			(this.goBackAndCloseModalsCommand = new Command(async () => await GoBackAndCloseModals()));

		public void RefreshUser()
		{
			this.RaisePropertyChanged(nameof(CurrentUserLogged));
		}

		public virtual bool NeedRefresh()
		{
			return false;
		}

		public virtual void ClearBindingContext()
		{
		}

		public virtual async Task<bool> CanGoBack()
		{
			return await Task.FromResult(true);
		}

		public virtual async Task<bool> Preload(bool refresh = false)
		{
			return await Task.FromResult(false);
		}

		public virtual void Load()
		{
		}

		public virtual async Task Postload()
		{
			await Task.FromResult(false);
		}

		public virtual void Refresh()
		{
		}

		public void EnableMasterMenu(bool isEnabled)
		{
			// On Android tablets the gesture setting is left unchanged.
			if (Device.RuntimePlatform == Device.Android &&
				Device.Idiom == TargetIdiom.Tablet)
			{
				return;
			}
			if (Application.Current.MainPage is MasterDetailPage mp)
			{
				mp.IsGestureEnabled = isEnabled;
			}
		}

		public void ResetAppContents()
		{
			ViewModelLocator.Instance.MyCollectionViewModel.Reset();
		}

		protected async Task ExecuteAndWaitForLoad(Func<Task> operation)
		{
			// Records the start time so the Android branch can pad the total time up to the page
			// animation length.
			DateTime start = DateTime.Now;

			await this.ExecuteInternetBoundWithoutIsBusyAsync(operation, false);

			// Example: if PageAnimationLength is 300 and the operation took 120 ms, delay is 180.
			// If it took 400 ms, delay is negative and no wait happens.
			int delay = CommonSettings.PageAnimationLength - (int)DateTime.Now.Subtract(start).TotalMilliseconds;

			if (Device.RuntimePlatform == Device.Android && delay > 0)
			{
				await Task.Delay(delay);
			}
		}

		protected async Task ExecuteInternetBoundAsync(Func<Task> operation)
		{
			// The inner call catches every exception, Exception included, so a failing operation
			// still reaches the reset of IsBusy.
			this.IsBusy = true;
			await this.ExecuteInternetBoundWithoutIsBusyAsync(operation);
			this.IsBusy = false;
		}

		protected async Task ExecuteInternetBoundWithoutIsBusyAsync(Func<Task> operation)
		{
			// Passes silentMode false, so errors are registered with their user message.
			await this.ExecuteInternetBoundWithoutIsBusyAsync(operation, false);
		}

		protected async Task ExecuteInternetBoundWithoutIsBusyAsync(Func<Task> operation, bool silentMode)
		{
			// Without internet access the operation is not run, and only the connectivity error is
			// registered.
			if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
			{
				ErrorLog.RegisterError("There's no internet connection.", silentMode, Strings.Strings.NotInternetConnection);
				return;
			}
			try
			{
				await operation?.Invoke();
			}
			catch (RefreshtokenException ex)
			{
				ErrorLog.RegisterException(ex);
				await this.SignOutAndRequestLoginToUser();
			}
			catch (MissingTokenException ex)
			{
				ErrorLog.RegisterException(ex, silentMode, string.Format(Strings.Strings.GenericCodedError, "Lobo"));
			}
			catch (UnknownRefreshTokenException ex)
			{
				ErrorLog.RegisterException(ex, silentMode, string.Format(Strings.Strings.GenericCodedError, "Brainiac"));
			}
			catch (HttpResponseException ex)
			{
				// A 401 signs the user out and returns without registering an error.
				if (ex.StatusCode == HttpStatusCode.Unauthorized)
				{
					await this.SignOutAndRequestLoginToUser();
					return;
				}
				ErrorLog.RegisterException(ex, silentMode, this.GetHttpResponseExceptionUserMessage(ex));
			}
			catch (TaskCanceledException ex)
			{
				ErrorLog.RegisterException(ex, silentMode, Strings.Strings.GenericError);
			}
			catch (HttpRequestException ex)
			{
				ErrorLog.RegisterException(ex, silentMode, string.Format(Strings.Strings.GenericCodedError, "Tao Pai Pai"));
			}
			catch (Exception ex)
			{
				ErrorLog.RegisterException(ex, silentMode, Strings.Strings.SHIELDISUnderActtack);
			}
		}

		protected async Task SignOutAndRequestLoginToUser()
		{
			// Handle previous modal pages, they need to be closed
			try
			{
				// Errors from popping are ignored so that the rest of the sign-out still runs.
				await this.NavigationService.PopToRootAsync(false);
			}
			catch { }

			// Handle discover view
			DiscoverViewModel vm = DependencyService.Get<DiscoverViewModel>();
			if (vm != null)
			{
				vm.ClearBindingContext();
			}

			// Unsubscribe notifications
			var ns = DependencyService.Get<INotificationService>();
			// Unsubscribe runs on the thread pool and is awaited before the stored data is
			// cleared.
			await Task.Run(() => ns.Unsubscribe());

			// Reset scan count on ads
			if (CommonSettings.CurrentUserLogged != null && !CommonSettings.CurrentUserLogged.IsUnlimited)
			{
				this.barCodeScanWithAdsService.ResetScanCount();
			}

			// Remove user in Settings
			this.settingsService.SecureStoreSave<UserData>(CommonSettings.SETTING_USER_DATA, null);
			this.settingsService.SecureStoreSave<LoginData>(CommonSettings.SETTING_LOGIN_DATA, null);
			this.settingsService.SecureStoreDelete(CommonSettings.SETTING_SEND_EMAIL_VERIFICATION);
			CommonSettings.LoginData = null;

			// Reset app
			this.ResetAppContents();
			// Navigation is reset only after every piece of user state has been cleared.
			this.NavigationService.ResetToStartup();
		}

		protected async Task GoBack()
		{
			// Waits 100 ms before asking CanGoBack, in both back commands.
			await Task.Delay(100);
			if (await this.CanGoBack())
			{
				await this.NavigationService.PopAsync();
			}
		}

		protected async Task GoBackAndCloseModals()
		{
			await Task.Delay(100);
			if (await this.CanGoBack())
			{
				// Unlike GoBack, this pops all modal pages rather than one page.
				await this.NavigationService.PopAllModalsAsync();
			}
		}

		protected async Task OpenUrl(string url)
		{
			// The finally clears the silent flag even when Browser.OpenAsync throws.
			if (!this.IsSilentlyBusy)
			{
				this.IsSilentlyBusy = true;
				try
				{
					await Browser.OpenAsync(url, new BrowserLaunchOptions
					{
						LaunchMode = BrowserLaunchMode.SystemPreferred,
						TitleMode = BrowserTitleMode.Show,
						PreferredToolbarColor = ColorHelper.Theme("NavBarBackground"),
						PreferredControlColor = ColorHelper.Theme("NavBarTitleDark")
					});
				}
				finally
				{
					this.IsSilentlyBusy = false;
				}
			}
		}

		protected void OnModelLoaded(object sender)
		{
			// Raised only when at least one handler is attached.
			if (this.ModelLoaded != null)
			{
				this.ModelLoaded(sender, EventArgs.Empty);
			}
		}

		protected void ActivateSubscription(bool resetNavigation)
		{
			// Requires CurrentUserLogged to be non-null. The unlimited flag is persisted at once
			// so the stored user data matches.
			CommonSettings.CurrentUserLogged.IsUnlimited = true;
			this.settingsService.SecureStoreSave(CommonSettings.SETTING_USER_DATA, CommonSettings.CurrentUserLogged);

			if (Application.Current.MainPage is MasterDetailPage mp)
			{
				var masterVM = mp.Master?.BindingContext as MasterViewModel;
				masterVM?.RefreshUser();
			}

			ViewModelLocator.Instance.DiscoverViewModel?.RefreshUser();

			this.ResetAppContents();

			// True marks this view as the first in the stack for custom navigation. False
			// refreshes the discover view instead.
			if (resetNavigation)
			{
				CommonSettings.ManageCustomNavigation = this.FirstViewInStack = true;
			}
			else
			{
				ViewModelLocator.Instance.DiscoverViewModel?.RefreshDiscoverCommand?.Execute(null);
			}
		}

		protected async Task RequestSensitiveContentConsent(int pegi, Func<Task> operation)
		{
			// At or above the sensitive rating, only the dialog is shown and the operation is not
			// run. Below it, the operation runs directly.
			if (pegi >= (int)CommonSettings.SensitivePegi)
			{
				await DependencyService.Get<IDialogService>().ShowDialogAsync(string.Empty,
																			  Strings.Strings.ViewSensitiveContentConfirm,
																			  Strings.Strings.Ok);
			}
			else
			{
				await operation();
			}
		}

		private string GetHttpResponseExceptionUserMessage(HttpResponseException ex)
		{
			// Starts from the generic message, and only the specific status and error-code pairs
			// below replace it. Example: a 400 with "validation_error" gives the coded message
			// with "Negan", while a 400 with any other code keeps the generic text.
			string message = Strings.Strings.SHIELDISUnderActtack;

			switch (ex.StatusCode)
			{
				case HttpStatusCode.ServiceUnavailable: // 503
					message = Strings.Strings.ServerMaintenanceErrorDescription;
					break;
				case HttpStatusCode.InternalServerError: // 500
					if (ex.Error != null && ex.Error.Error == "invalid_grant")
					{
						message = string.Format(Strings.Strings.GenericCodedError, "Galactus");
					}
					break;
				case HttpStatusCode.MethodNotAllowed: // 405
					if (ex.Error != null && ex.Error.Error == "token_activation_failed")
					{
						message = string.Format(Strings.Strings.GenericCodedError, "Harley Quinn");
					}
					break;
				case HttpStatusCode.BadRequest: // 400
					if (ex.Error != null)
					{
						switch (ex.Error.Error)
						{
							case "invalid_clientid":
							case "invalid_clientsecret":
							case "invalid_deviceid":
							case "validation_error":
								message = string.Format(Strings.Strings.GenericCodedError, "Negan");
								break;
							default:
								break;
						}
					}
					break;
				default:
					break;
			}

			return message;
		}
	}
}
