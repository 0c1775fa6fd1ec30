/*
 * Shows the paged comments of a list given by ListHeader, and lets the user read more, add a
 * comment, or open a commenter's profile. Preload resets paging and fetches page 1, Load puts it
 * into Comments, and LoadMoreItemCommand appends later pages using the shared pageNumber and
 * morePages. To add a comment, the view model subscribes to a message, opens the
 * EditLargeTextViewModel modal, and publishes whatever text the modal sends back.
 */
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ListCommentsViewModel : ViewModelBase
    {
        #region - Attributes -

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Must be set before Preload, because without it no request is made, Preload returns
        /// false, and the commands that need it do nothing.
        /// </summary>
        private ListBase listHeader;
        private RangeEnabledObservableCollection<Comment> comments;

        /// <summary>
        /// Holds page 1 between Preload and Load, and is cleared once Load has used it.
        /// </summary>
        private IEnumerableWithCount<Comment> preloadData;

        private int pageNumber = 1;
        private bool morePages;

        #endregion

        #region - Properties -

        public ListBase ListHeader
        {
            get { return this.listHeader; }
            set
            {
                this.listHeader = value;
                RaisePropertyChanged(nameof(ListHeader));
            }
        }

        public RangeEnabledObservableCollection<Comment> Comments
        {
            get { return this.comments; }
            set
            {
                this.comments = value;
                RaisePropertyChanged(nameof(Comments));
            }
        }

        #endregion

        #region - Commands -

        public Command ShowCommentViewCommand { get; private set; }

        public Command NavigateToUserProfileCommand { get; private set; }

        public Command LoadMoreItemCommand { get; private set; }

        #endregion

        #region - Constructores y Metodos de Inicializacion -

        public ListCommentsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>(DependencyFetchTarget.GlobalInstance);
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            this.ShowCommentViewCommand = new Command(async () => { await ShowCommentViewCommandExecute(); });
            this.NavigateToUserProfileCommand = new Command<int>(async (int i) => { await NavigateToUserProfileCommandExecute(i); });
            this.LoadMoreItemCommand = new Command(async () => { await LoadMoreItemCommandExecute(); });
        }

        #endregion

        #region - Carga de Datos -

        /// <summary>
        /// Resets pageNumber and preloadData on each call, so a refresh always starts again from
        /// page 1.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            this.IsBusy = true;
            this.EnableMasterMenu(false);

            this.pageNumber = 1;
            this.preloadData = null;

            if (this.listHeader != null)
            {
                await this.ExecuteAndWaitForLoad(async () =>
                {
                    this.preloadData = await this.WebApiProvider.GetListCommentsAsync(this.listHeader.Id, this.pageNumber);
                });
            }

            return this.preloadData != null;
        }

        public override void Load()
        {
            this.Comments = new RangeEnabledObservableCollection<Comment>(this.preloadData.Items);
            this.morePages = this.preloadData.MorePages;

            this.preloadData = null;

            this.IsBusy = false;
        }

        #endregion

        #region - Metodos Relacionados con Comandos -

        private async Task LoadMoreItemCommandExecute()
        {
            if (this.listHeader != null && this.morePages && !this.IsBusy)
            {
                // Starts as null; a failed request leaves it null, which the check below covers.
                IEnumerableWithCount<Comment> tmpComments = null;

                // Advanced before the request, so the call fetches the next page, and stepped back
                // if the request fails.
                this.pageNumber++;

                await this.ExecuteInternetBoundAsync(async () =>
                {
                    tmpComments = await this.WebApiProvider.GetListCommentsAsync(this.listHeader.Id, this.pageNumber);
                });

                if (tmpComments != null)
                {
                    if (tmpComments.Items != null && tmpComments.Items.Any())
                    {
                        // The collection is bound to the UI, so items are added on the main
                        // thread. This happens later and asynchronously, after morePages has
                        // already been updated.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Comments.AddRange(tmpComments.Items);
                        });
                    }

                    this.morePages = tmpComments.MorePages;
                }
                else
                {
                    this.pageNumber--;
                }
            }
        }

        /// <summary>
        /// Subscribes before opening the modal so that the modal's reply is received. The handler
        /// publishes a non-null text and then unsubscribes, so each subscription handles one reply,
        /// including a null one.
        /// </summary>
        private async Task ShowCommentViewCommandExecute()
        {
            if (!this.IsSilentlyBusy && this.listHeader != null)
            {
                this.IsSilentlyBusy = true;

                //Suscribimos el VM al mensaje que nos mande el modal del EditLarge
                MessagingCenter.Subscribe<EditLargeTextViewModel, string>(this, "editLargeText",
                    async (EditLargeTextViewModel sender, string comment) =>
                    {
                        if (comment != null)
                        {
                            await PublishComment(comment);
                        }

                        //Desuscribimos el VM al mensaje que nos mande el modal del EditLarge
                        MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, "editLargeText");
                    });

                await this.NavigationService.PushModalAsync<EditLargeTextViewModel>(vm =>
                {
                    // When the list has no creator the modal title is empty; otherwise the
                    // creator's nickname is formatted into the AboutList string.
                    vm.Title = this.listHeader.Creator != null
                        ? string.Format(Strings.Strings.AboutList, this.listHeader.Creator.NickName)
                        : string.Empty;

                    vm.Placeholder = Strings.Strings.PlaceholderCommentList;
                });

                this.IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Posts the text to the list. Only a returned id above zero counts as published, and only
        /// then is the comment filled with the current user's details and placed first in Comments.
        /// </summary>
        private async Task PublishComment(string comment)
        {
            if (!this.IsBusy && comment != null && this.listHeader != null)
            {
                var myComment = new Comment {Text = comment};

                await this.ExecuteInternetBoundAsync(async () =>
                {
                    myComment.Id = await this.WebApiProvider.CommentList(this.listHeader.Id, myComment);
                });

                if (myComment.Id > 0)
                {
                    //Metemos la información del usuario logeado en el comentario que ha publicado
                    myComment.UserId = this.CurrentUserLogged.Id;
                    myComment.UserAvatar = this.CurrentUserLogged.Avatar;
                    myComment.UserName = this.CurrentUserLogged.NickName;
                    // The timestamp is the local UTC time converted with
                    // CommonFunctions.ToUnixDate, not a time returned by the server.
                    myComment.CreatedAt = CommonFunctions.ToUnixDate(System.DateTime.UtcNow);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Comments.Insert(0, myComment);
                    });
                }

                // CommentList is logged after every attempt that passes the guard, whether or not
                // an id above zero came back.
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.CommentList, null);
            }
        }

        /// <summary>
        /// Opens the profile of the given user id with ForceLoad set, using IsSilentlyBusy to
        /// ignore repeated taps while the push is in progress.
        /// </summary>
        private async Task NavigateToUserProfileCommandExecute(int userId)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;
                await this.NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    vm.UserId = userId;
                    vm.ForceLoad = true;
                });
                this.IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
