/*
 * Runs the "my box" screen and chooses which child view model shows the box. Preload fetches the
 * box on every call and the settings once. Load, Refresh, Reload and OnBoxCreated pass a MyBox to
 * SetContents, which maps the global box status to the active, closed, empty or create child view
 * model, hands it the box and then sets Status. The ContentViewModel setter moves the
 * PropertyChanged subscription to the new child, copies its commands for binding and forwards the
 * child's IsBusy. While Status is Create, the back button walks backward through the creation
 * steps instead of leaving the screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class MyBoxViewModel : ViewModelBase
    {
        private readonly IMailboxService mailboxService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Create here turns on step-by-step back navigation in CanGoBack and makes NeedRefresh
        /// ignore the REFRESH_MY_BOX message.
        /// </summary>
        private CommonEnums.MyBoxContentStatus status;
        /// <summary>
        /// Holds the last fetched box until Load, Refresh or Reload applies it; a null value leaves
        /// the current contents in place.
        /// </summary>
        private MyBox preloadData;
        private BoxViewModelBase contentViewModel;
        private Command showDialogMenuCommand, navigateToBoxEditionsCommand;
        private bool showDialogMenu, showCoverLoader, showPaymentLoader, showPaymentSuccessView;

        public MyBoxViewModel() : base()
        {
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Properties

        public CommonEnums.MyBoxContentStatus Status
        {
            get { return status; }
            set { status = value; RaisePropertyChanged("Status"); }
        }

        public BoxViewModelBase ContentViewModel
        {
            get { return contentViewModel; }
            private set
            {
                //Unsuscribe from previous dynamic view model
                if (contentViewModel != null)
                {
                    // Without unhooking here, a child that has been replaced would keep pushing
                    // its IsBusy value into this view model.
                    contentViewModel.PropertyChanged -= ContentViewModel_PropertyChanged;
                }
                contentViewModel = value;

                //Suscribe to new dynamic view model
                if (contentViewModel != null)
                {
                    contentViewModel.PropertyChanged += ContentViewModel_PropertyChanged;

                    //Optimize dynamic view model commands suscription
                    ShowDialogMenuCommand = contentViewModel.ShowDialogMenuCommand;
                    NavigateToBoxEditionsCommand = contentViewModel.NavigateToBoxEditionsCommand;
                }
                RaisePropertyChanged("ContentViewModel");
            }
        }
        #endregion

        #region Commands
        public bool ShowDialogMenu
        {
            get { return showDialogMenu; }
            set { showDialogMenu = value; RaisePropertyChanged("ShowDialogMenu"); }
        }

        public Command ShowDialogMenuCommand
        {
            get { return showDialogMenuCommand; }
            private set { showDialogMenuCommand = value; RaisePropertyChanged("ShowDialogMenuCommand"); }
        }

        public Command NavigateToBoxEditionsCommand
        {
            get { return navigateToBoxEditionsCommand; }
            private set { navigateToBoxEditionsCommand = value; RaisePropertyChanged("NavigateToBoxEditionsCommand"); }
        }

        public bool ShowCoverLoader
        {
            get { return showCoverLoader; }
            set { showCoverLoader = value; RaisePropertyChanged("ShowCoverLoader"); }
        }

        public bool ShowPaymentLoader
        {
            get { return showPaymentLoader; }
            set { showPaymentLoader = value; RaisePropertyChanged("ShowPaymentLoader"); }
        }

        public bool ShowPaymentSuccessView
        {
            get { return showPaymentSuccessView; }
            set { showPaymentSuccessView = value; RaisePropertyChanged("ShowPaymentSuccessView"); }
        }

        public Command ClosePaymentSuccessViewCommand { get; private set; }
        #endregion

        public BoxSettings Settings { get; private set; }

        //Event
        /// <summary>
        /// Event launched when the box creation step changed
        /// </summary>
        public event System.EventHandler<BoxCreationEventArgs> CreationStepChanged;

        /// <summary>
        /// Has no change notification, so it must be set before ShowDialogMenu is raised.
        /// </summary>
        public CommonEnums.BoxDialogMenu MenuToShow { get; set; }

        #region BindingContext
        /// <summary>
        /// Fields are written directly, with no notifications, except ContentViewModel, which goes
        /// through its setter so the old child is unhooked.
        /// </summary>
        public override void ClearBindingContext()
        {
            preloadData = null;
            status = CommonEnums.MyBoxContentStatus.Unknown;
            showDialogMenu = false;
            ContentViewModel = null;
            ForceLoad = true;
        }

        public override async Task<bool> CanGoBack()
        {
            // An open dialog menu takes the back press: the menu closes and the screen stays.
            if (showDialogMenu)
            {
                ShowDialogMenu = false;
                return false;
            }

            //Only active if box not created
            if (status == CommonEnums.MyBoxContentStatus.Create)
            {
                // Status Create is set only after SetContents has assigned CreateBoxViewModel as
                // the child.
                var vm = contentViewModel as CreateBoxViewModel;
                if (vm.CurrentStep == CommonEnums.BoxCreationStep.Landing)
                    return true;

                // The cover loader stays visible for 200 ms before the step changes; the Landing
                // step returned true above, so back leaves the screen only from there.
                ShowCoverLoader = true;
                await Task.Delay(200);

                // Each step goes back to the one before it, e.g. Address goes to Collections. A
                // step not listed stays as it is, but the back press is still consumed.
                switch (vm.CurrentStep)
                {
                    case CommonEnums.BoxCreationStep.Collections:
                        SetBoxCreationStep(CommonEnums.BoxCreationStep.Landing);
                        break;

                    case CommonEnums.BoxCreationStep.Address:
                        SetBoxCreationStep(CommonEnums.BoxCreationStep.Collections);
                        break;

                    case CommonEnums.BoxCreationStep.Shipping:
                        SetBoxCreationStep(CommonEnums.BoxCreationStep.Address);
                        break;

                    case CommonEnums.BoxCreationStep.Payment:
                        SetBoxCreationStep(CommonEnums.BoxCreationStep.Shipping);
                        break;
                }

                ShowCoverLoader = false;
                return false;
            }

            return true;
        }
        #endregion

        #region Load functions
        /// <summary>
        /// Check if it is necessary to update the BindingContext
        /// </summary>
        public override bool NeedRefresh()
        {
            // IsBusy is set before the stored bool is returned; SetContents clears it again after
            // the refresh.
            if (status != CommonEnums.MyBoxContentStatus.Create && mailboxService.Contains("REFRESH_MY_BOX"))
            {
                //Wait for change to execute refresh and set ViewModel.IsBusy to True
                IsBusy = true;
                return mailboxService.PickUp<bool>("REFRESH_MY_BOX", false);
            }

            // The child may check its own refresh needs, but its result is ignored, so this path
            // always reports no change.
            contentViewModel?.NeedRefresh();

            return false; // No change request
        }

        /// <summary>
        /// Load web api data
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetMyBoxAsync();

                // Settings are fetched once per instance, while the box is fetched again on every
                // preload.
                if (Settings == null)
                {
                    Settings = await WebApiProvider.GetBoxSettings();
                }
            });
            return true;
        }

        /// <summary>
        /// Set BindingContext with preloadData
        /// </summary>
        public override void Load()
        {
            // After applying the data, a navigation event is logged with the MyBox screen name.
            SetContents(preloadData);

            var attributes = new Dictionary<string, string>();
            attributes.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyBox);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, attributes);
        }

        /// <summary>
        /// Set BindingContext to ActiveBoxViewModel, ClosedBoxViewModel or EmptyBoxViewModel
        /// </summary>
        public override void Refresh()
        {
            SetContents(preloadData);
        }

        /// <summary>
        /// Reload box and show changes after with the current view model
        /// </summary>
        public async Task Reload()
        {
            // Uses the wrapper that does not toggle IsBusy. SetContents runs after the wrapper
            // returns, using whatever preloadData then holds.
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                preloadData = await WebApiProvider.GetMyBoxAsync();
            });
            SetContents(preloadData);
        }
        #endregion

        public void SetBoxCreationStep(CommonEnums.BoxCreationStep step)
        {
            // This hard cast holds only while the child is CreateBoxViewModel, so callers use it
            // only while Status is Create.
            var createBoxViewModel = (CreateBoxViewModel)contentViewModel;
            createBoxViewModel.CurrentStep = step;

            // The event is raised after the step is stored, so subscribers read the new step from
            // the view model as well as from the event arguments.
            CreationStepChanged?.Invoke(this, new BoxCreationEventArgs() { CurrentStep = step });
        }

        public async Task OnBoxCreated(MyBox box)
        {
            // The contents switch to the new box once the popup push has completed.
            await NavigationService.PushPopupAsync<BoxCreatedPopupViewModel>();

            SetContents(box);
        }

        /// <summary>
        /// Initialización del múltiple bindingContext y su estado según los datos
        /// recibidos por el API
        /// </summary>
        /// <param name="box"></param>
        public void SetContents(MyBox box)
        {
            // A null box leaves the child and Status unchanged, but IsBusy is still cleared at the
            // end in every case.
            if (box != null)
            {
                //Asigno el bindingContext del contenido
                var contentStatus = CommonEnums.MyBoxContentStatus.Unknown;
                // A missing Properties gives status 0, which goes to whichever case matches that
                // value, or else to the default Create branch.
                switch ((CommonEnums.GlobalBoxStatus)(box.Properties?.Status ?? 0))
                {
                    case CommonEnums.GlobalBoxStatus.Active:
                        // Only a box that is still Active (being prepared) is editable, so it gets
                        // the active view. Any other current-box status shows the closed view.
                        if (box.CurrentBox.Status == CommonEnums.BoxStatus.Active)
                        {
                            ContentViewModel = ViewModelLocator.Instance.ActiveBoxViewModel;
                            contentStatus = CommonEnums.MyBoxContentStatus.Active;
                        }
                        else
                        {
                            ContentViewModel = ViewModelLocator.Instance.ClosedBoxViewModel;
                            contentStatus = CommonEnums.MyBoxContentStatus.Closed;
                        }
                        break;


                    case CommonEnums.GlobalBoxStatus.Empty:
                        {
                            ContentViewModel = ViewModelLocator.Instance.EmptyBoxViewModel;
                        }
                        contentStatus = CommonEnums.MyBoxContentStatus.Empty;
                        break;

                    case CommonEnums.GlobalBoxStatus.Inactive:
                    default:
                        {
                            // Inactive and any status not listed get the creation view, which is
                            // reset before it receives the box so an earlier, half-finished
                            // creation does not carry over.
                            ContentViewModel = ViewModelLocator.Instance.CreateBoxViewModel;
                            ContentViewModel.ClearBindingContext();
                        }
                        contentStatus = CommonEnums.MyBoxContentStatus.Create;
                        break;
                }
                // The box is handed to the child before Status changes, so views that switch on
                // Status find the child's contents already set.
                ContentViewModel.MyBox = box;
                Status = contentStatus;
            }

            //Enable load more flag
            IsBusy = false;
        }

        private void InitializeCommands()
        {
            // Only hides the success view; nothing else changes.
            ClosePaymentSuccessViewCommand = new Command(() => ShowPaymentSuccessView = false);
        }

        private void ContentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsBusy is forwarded from the child; its other property changes are ignored
            // here.
            if (e.PropertyName == "IsBusy")
            {
                IsBusy = ContentViewModel.IsBusy;
            }
        }
    }
}
