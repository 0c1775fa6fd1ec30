/*
 * Routes the app's navigation through the page shown as the detail of a MasterDetailPage, or
 * through the main page itself when there is none. It also handles the Rg popup stack and opens
 * the system browser for URL targets. Pages are built by PageFactory from a view model type, or by
 * LoadPage from an integer CommonEnums.AppPages code and a string id. Before a normal or modal
 * push, OnPrePush dismisses at most one open popup. Pops check the view model's FirstViewInStack
 * flag, and when it is set, ResetToDiscover rebuilds the whole root shell instead of popping.
 * CommonSettings.ManageCustomNavigation is state shared by LoadPage, ResetToDiscover and
 * PopAsync(int), and it decides how the latter behaves on short stacks.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Selritro.Core.ViewModel.Base;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Selritro.Core.Helpers;
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Essentials;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Modals;
using Selritro.Core.Views.Controls;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.NavigationService))]

namespace Selritro.Core.Services
{
    public partial class NavigationService : INavigationService
    {
        /// <summary>
        /// The page that navigation acts on. Reading it gives the detail of a MasterDetailPage, or
        /// the main page when the app is not in master-detail mode. Writing it replaces the detail,
        /// or else the whole main page.
        /// </summary>
        public Page DetailPage
        {
            get
            {
                // When MainPage is not a MasterDetailPage, the as cast yields null and the ??
                // falls back to MainPage itself.
                return (Application.Current.MainPage as MasterDetailPage)?.Detail ?? Application.Current.MainPage;
            }
            set
            {
                if (Application.Current.MainPage is MasterDetailPage mainPage)
                {
                    mainPage.Detail = value;
                    // Setting IsPresented to false hides the master pane, so the newly assigned
                    // detail is what the user sees.
                    mainPage.IsPresented = false;
                }
                else
                {
                    Application.Current.MainPage = value;
                }
            }
        }

        /// <summary>
        /// Navigation of the detail page, so pushes and pops act on the page the user sees.
        /// </summary>
        private INavigation FormsNavigation
        {
            get
            {
                // Yields null when there is no detail or main page. IsPageAlreadyCreated treats
                // that case as an empty stack.
                return DetailPage?.Navigation;
            }
        }

        /// <summary>
        /// Shoves a new ViewModel onto the Navigation stack and sets up the View.
        /// </summary>
        /// <param name="initialize">Optional action to initialize the ViewModel</param>
        /// <typeparam name="T">The type of page.</typeparam>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PushAsync<T>(Action<T> initialize = null) where T : class, Core.ViewModel.Base.IViewModel, new()
        {
            // Builds the view for view model type T through PageFactory, handing it the optional
            // initialize action.
            Page view = PageFactory.CreateFromViewModel<T>(initialize);

            // Dismisses at most one popup before the push. Any exception from that dismissal is
            // swallowed inside OnPrePush.
            await OnPrePush();

            await FormsNavigation.PushAsync(view);
        }

        /// <summary>
        /// Pushes a page chosen by an AppPages code, with targetID as the entity id in string form.
        /// URL codes open a browser instead. On iOS, Discover and Search are ignored. Any other
        /// code goes through LoadPage with fromNotificationStartup set to false, so
        /// FirstViewInStack stays false. On other platforms Search has no case in LoadPage, so it
        /// falls into the default branch and yields a Discover page.
        /// </summary>
        public async Task PushAsync(int targetPage, string targetID)
        {
            if (targetPage == (int)CommonEnums.AppPages.Url)
            {
                // CommonFunctions.RedirectToSelritro turns the id string into the URL that is
                // opened.
                string url = CommonFunctions.RedirectToSelritro(targetID);

                // Xamarin.Essentials opens the link in the system-preferred in-app browser, with
                // toolbar and control colours read from theme keys. The return below ensures
                // nothing is pushed onto the navigation stack for a URL.
                await Browser.OpenAsync(url, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = ColorHelper.Theme("NavBarBackground"),
                    PreferredControlColor = ColorHelper.Theme("NavBarTitleDark")
                });
                return;
            }

            //Solo ejecutar resto de código si la página no es la de de descubrir, ya que no necesitamos iniciar otra de nuevo en tal caso

            if (!(Device.RuntimePlatform == "iOS" && (targetPage == (int)CommonEnums.AppPages.Discover || targetPage == (int)CommonEnums.AppPages.Search)))
            {
                // Passing false means LoadPage sets ManageCustomNavigation only in its
                // Discover/default branch, where it clears it.
                Page view = LoadPage(targetPage, targetID, false);
                // LoadPage returns null when the same page, with the same id where one applies, is
                // already on top of the stack. Repeating the same request therefore pushes no
                // duplicate.
                if (view != null)
                {
                    await OnPrePush();
                    // The push goes to the detail page's navigation, so the master pane stays in
                    // place.
                    await FormsNavigation.PushAsync(view);
                }
            }
        }

        /// <summary>
        /// Shoves a new ViewModel onto the Navigation stack modally, and sets up the View.
        /// </summary>
        /// <param name="initialize">Optional action to initialize the ViewModel</param>
        /// <typeparam name="T">The type of page.</typeparam>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PushModalAsync<T>(Action<T> initialize = null) where T : class, Core.ViewModel.Base.IViewModel, new()
        {
            // Same as the view-model PushAsync, but the page goes onto the modal stack.
            Page view = PageFactory.CreateFromViewModel<T>(initialize);

            await OnPrePush();

            // Modal pages are checked first by PopAsync and CanGoBack, so this page takes over
            // back handling until it is popped.
            await FormsNavigation.PushModalAsync(view);
        }

        /// <summary>
        /// Shoves a new page onto the Navigation stack modally.
        /// </summary>
        /// <typeparam name="T">The type of page.</typeparam>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PushModalAsync<T>() where T : Page
        {
            // Builds the page straight from its view type, so there is no view model initializer
            // to run.
            Page view = PageFactory.CreateFromView<T>();

            await OnPrePush();

            await FormsNavigation.PushModalAsync(view);
        }

        /// <summary>
        /// Shoves a new ViewModel onto the Navigation stack and sets up the View as a popup.
        /// </summary>
        /// <param name="initialize">Optional action to initialize the ViewModel</param>
        /// <typeparam name="T">The type of page.</typeparam>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PushPopupAsync<T>(Action<T> initialize = null) where T : class, Core.ViewModel.Base.IViewModel, new()
        {
            // Popups do not go through OnPrePush, so a new popup stacks over any popup already
            // open.
            Page view = PageFactory.CreateFromViewModel<T>(initialize);

            // The as cast yields null if T's view is not a PopupPage.
            await PopupNavigation.Instance.PushAsync(view as PopupPage);
        }

        /// <summary>
        /// Pops the current page.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task PopAsync()
        {
            // An open modal always takes priority, and the detail navigation stack is only popped
            // when no modal is open.
            if (FormsNavigation.ModalStack.Any())
            {
                //Pop from modals
                if (FormsNavigation.ModalStack.Last()?.BindingContext is ViewModelBase vm && vm.FirstViewInStack)
                {
                    // A modal marked as the first view in its stack is not popped. The whole root
                    // is replaced by a fresh Discover shell instead, and this call is synchronous.
                    ResetToDiscover();
                }
                else
                {
                    // Pops only the topmost modal, with the default animation.
                    await FormsNavigation.PopModalAsync();
                }
            }
            else
            {
                //Pop from navigation stack
                MasterDetailPage masterdetail = (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage);
                // firstView stays false when the main page is not a MasterDetailPage, or its
                // detail is not a NavigationPage. In those cases the page is popped normally.
                bool firstView = false;

                if (masterdetail != null)
                {
                    if (((masterdetail.Detail as NavigationPage)?.CurrentPage.BindingContext is ViewModelBase vm))
                    {
                        firstView = vm.FirstViewInStack;
                        // Call OnDestroyed manually because it has two pop and assume the loading of the page, it wont destroy the page
                        if (((masterdetail.Detail as NavigationPage)?.CurrentPage is IContentPageLifeCicle lifeCicle))
                        {
                            // OnDestroyed runs before the pop and also on the path that ends in
                            // ResetToDiscover.
                            lifeCicle.OnDestroyed(false);
                        }
                    }
                }

                // A detail page marked FirstViewInStack has no page beneath it to return to. The
                // shell is rebuilt with Discover instead.
                if (!firstView)
                {
                    await FormsNavigation.PopAsync();
                }
                else
                {
                    ResetToDiscover();
                }
            }
        }

        /// <summary>
        /// Pop to root.
        /// </summary>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PopAsync(int pagesToSkip)
        {
            //primero comprobar si la ultima vista no es el discover view, que en caso de ser se ha empezado la app desde un notification y debería de volver al discover
            if (FormsNavigation.NavigationStack.Count > pagesToSkip + 2)
            {
                // Removes pagesToSkip pages just below the top, then pops the top, which goes back
                // pagesToSkip + 1 levels. Example: stack [A,B,C,D,E] with pagesToSkip 2 gives 5 >
                // 4. D is removed and then C, each as the second-to-last page, leaving [A,B,E].
                // The pop then shows B. The +2 in the guard ensures at least the root and one more
                // page remain after the pop.
                for (int i = 0; i < pagesToSkip; i++)
                {
                    FormsNavigation.RemovePage(FormsNavigation.NavigationStack[FormsNavigation.NavigationStack.Count - 2]);
                }

                // This goes through the parameterless PopAsync. If a modal is open, that modal is
                // popped even though the pages above were removed from the navigation stack. A
                // FirstViewInStack top page leads to ResetToDiscover instead of a pop.
                await PopAsync();
            }
            else if (CommonSettings.ManageCustomNavigation)
            {
                // The stack is too short to skip pages and custom navigation is active. If the
                // root is Discover, the stack is unwound to it. Otherwise the shell is rebuilt
                // with Discover, for example when the root is a comic page opened at startup.
                Page view = FormsNavigation.NavigationStack.First();
                if (view.BindingContext is DiscoverViewModel)
                    await PopToRootAsync(true);
                else
                    ResetToDiscover();
            }
            else
            {
                // Without custom navigation, a short stack simply unwinds to its root page with
                // animation.
                await PopToRootAsync(true);
            }
        }

        /// <summary>
        /// Pop from popup stack.
        /// </summary>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PopPopupAsync()
        {
            // Does nothing when no popup is open.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Pop all modal dialogs.
        /// </summary>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PopAllModalsAsync()
        {
            if (FormsNavigation.ModalStack.Any())
            {
                // The count is captured before the loop because ModalStack shrinks with each
                // completed pop. Each pop is awaited without animation, so all modals close in
                // turn.
                int modalCount = FormsNavigation.ModalStack.Count;

                for (int i = 0; i < modalCount; i++)
                    await FormsNavigation.PopModalAsync(false);
            }
        }

        /// <summary>
        /// Pop all popups.
        /// </summary>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PopAllPopupsAsync()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                // Closes every open popup in one call, and only when at least one is open.
                await PopupNavigation.Instance.PopAllAsync();
            }
        }

        /// <summary>
        /// Pop to root.
        /// </summary>
        /// <returns><see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PopToRootAsync(bool animate)
        {
            // Unwinds the detail navigation stack to its first page. The modal and popup stacks
            // are left untouched.
            await FormsNavigation.PopToRootAsync(animate);
        }

        /// <summary>
        /// Returns whether can go back or not based on the current <see cref="ICanGoBack.CanGoBack"/> implementation
        /// </summary>
        /// <returns><see cref="bool"/> representing the can back operation.</returns>
        public async Task<bool> CanGoBack()
        {
            // Starts as true, so back is allowed when no view model answers, for example with an
            // unknown main page type or a binding context that is not a ViewModelBase.
            bool canGoBack = true;

            if (Application.Current.MainPage is MasterDetailPage mainPage)
            {
                //First we need to see the modals
                if (FormsNavigation.ModalStack.Any())
                {
                    // Only the topmost modal's view model is asked, and the detail page is not
                    // consulted while a modal is open.
                    if (FormsNavigation.ModalStack.Last().BindingContext is ViewModelBase bindingContext)
                    {
                        canGoBack = await bindingContext.CanGoBack();
                    }
                }
                else
                {
                    if ((mainPage.Detail as NavigationPage)?.CurrentPage.BindingContext is ViewModelBase bindingContext)
                    {
                        canGoBack = await bindingContext.CanGoBack();

                        // When leaving is allowed, OnDestroyed(false) is fired here, before the
                        // caller performs the pop. Calling CanGoBack twice for one back action
                        // fires it twice.
                        if (canGoBack && ((mainPage.Detail as NavigationPage)?.CurrentPage is IContentPageLifeCicle lifeCicle))
                        {
                            lifeCicle.OnDestroyed(false);
                        }
                    }
                }
            }
            else if (Application.Current.MainPage is TransitionNavigationPage transitionPage)
            {
                // The non-master-detail shell, as set by ResetToStartup, only asks the view model
                // and fires no lifecycle callback.
                if (transitionPage.CurrentPage.BindingContext is ViewModelBase viewModel)
                {
                    canGoBack = await viewModel.CanGoBack();
                }
            }
            return canGoBack;
        }

        /// <summary>
        /// Resets the app back to the standard starting point.
        /// </summary>
        public void ResetToStartup()
        {
            // Replaces the entire main page with a plain TransitionNavigationPage that has no
            // master pane. DetailPage then resolves to this page.
            Application.Current.MainPage = new TransitionNavigationPage(PageFactory.CreateFromViewModel<StartupViewModel>());
        }
        public void ResetToDiscover()
        {
            // Clearing the flag first means a later PopAsync(int) on a short stack unwinds with
            // PopToRootAsync instead of rebuilding.
            CommonSettings.ManageCustomNavigation = false;
            ResetToPage(PageFactory.CreateFromViewModel<DiscoverViewModel>());
        }

        public void StartupPage(int targetPage, string targetId = null)
        {
            // Every code except Discover is treated as a notification startup. The created view
            // model is then marked FirstViewInStack, and ManageCustomNavigation is set from the
            // code. Example: a Comic code at startup yields a comic page whose back action
            // rebuilds the Discover shell.
            Page newPage = LoadPage(targetPage, targetId, targetPage != (int)CommonEnums.AppPages.Discover);

            // Null when IsPageAlreadyCreated finds the same page already on top of the current
            // detail stack. In that case the existing shell is kept.
            if (newPage != null)
            {
                ResetToPage(newPage);
            }
        }

        /// <summary>
        /// Builds a fresh master-detail shell with page as the root of its navigation stack,
        /// discarding all previous stacks. MainPage is assigned last, so the shell is fully
        /// configured before it is shown.
        /// </summary>
        private void ResetToPage(Page page)
        {
            TransitionNavigationPage navPage = new TransitionNavigationPage(page);
            MasterView masterView = new MasterView();

            MasterDetailRootPage masterDetail = new MasterDetailRootPage();

            // These colours are captured by the handler's closure. Opening the menu saves them and
            // closing it restores them, for this shell only.
            Color pageBackGroundColor = Color.Default;
            Color contentPageBackgroundColor = Color.Default;

            //This event only works in iOS and on phone devices
            masterDetail.IsPresentedChanged += (sender, e) =>
            {
                // The platform check runs on each event, so on other platforms and idioms opening
                // the menu changes nothing.
                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
                {
                    if (masterDetail.IsPresented)
                    {
                        // The casts require the detail to be a NavigationPage whose current page
                        // is a ContentPage.
                        ContentPage currentPage = (ContentPage)((NavigationPage)masterDetail.Detail).CurrentPage;
                        pageBackGroundColor = currentPage.BackgroundColor;
                        contentPageBackgroundColor = currentPage.Content.BackgroundColor;
                        // Dims the page while the menu is open. The page background turns black
                        // and its content fades to half opacity, so the content shows over black
                        // at 50 percent.
                        currentPage.BackgroundColor = Color.Black;
                        currentPage.Content.FadeTo(0.5);
                        // Content with a Default background would let the black show through
                        // unevenly once faded. Giving it white makes the whole area an even grey,
                        // since white at 0.5 over black gives mid grey.
                        if (currentPage.Content.BackgroundColor == Color.Default)
                        {
                            currentPage.Content.BackgroundColor = Color.White;
                        }
                    }
                    else
                    {
                        ContentPage currentPage = (ContentPage)((NavigationPage)masterDetail.Detail).CurrentPage;
                        // Restores the saved colours, including Default for content that had been
                        // switched to white.
                        currentPage.BackgroundColor = pageBackGroundColor;
                        currentPage.Content.BackgroundColor = contentPageBackgroundColor;
                        currentPage.Content.FadeTo(1);
                    }
                }
            };

            // Lets the user swipe the master pane open as well as using the toolbar button.
            masterDetail.IsGestureEnabled = true;
            masterDetail.Master = masterView;
            masterDetail.Detail = navPage;

            Application.Current.MainPage = masterDetail;
        }

        /// <summary>
        /// Maps an AppPages code to a newly built page whose view model is marked with
        /// fromNotificationStartup. It returns null when IsPageAlreadyCreated reports that page and
        /// id already on top. Unmatched codes fall into the Discover branch.
        /// </summary>
        private Page LoadPage(int targetPage, string targetID, bool fromNotificationStartup)
        {
            Page view = null;
            if (fromNotificationStartup)
                CommonSettings.ManageCustomNavigation = targetPage > (int)CommonEnums.AppPages.Discover;

            switch (targetPage)
            {
                case (int)(CommonEnums.AppPages.Comic): //comic
                    int entityId = 0;
                    // TryParse sets the out value to 0 on failure, so a null or malformed id
                    // produces a page for id 0.
                    int.TryParse(targetID, out entityId);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Comic, entityId))
                    {
                        // Comic headers are built with TypeId 1, and series headers in the next
                        // case use TypeId 0.
                        var comicHeader = new CollectionItem() { Id = entityId, TypeId = 1 };
                        view = PageFactory.CreateFromViewModel<ComicDetailViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ComicHeader = comicHeader;
                            // ForceLoad is set in most branches. It is not set for News,
                            // Subscription, Publisher, FollowRequests, Author, CreateAccount or
                            // Discover.
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Collection): //Collections
                    int serieId = 0;
                    int.TryParse(targetID, out serieId);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Collection, serieId))
                    {
                        var serieHeader = new CollectionItem() { Id = serieId, TypeId = 0 };
                        view = PageFactory.CreateFromViewModel<SerieDetailViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.SerieHeader = serieHeader;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.ComicLibrary): //my comic collection view
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.ComicLibrary))
                    {
                        view = PageFactory.CreateFromViewModel<MyCollectionViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Wanted): //my wanted collection view
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Wanted))
                    {
                        view = PageFactory.CreateFromViewModel<WantedViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            // The logged-in user is read inside the initializer and dereferenced
                            // directly, so this branch expects CommonSettings.CurrentUserLogged to
                            // be set.
                            var user = CommonSettings.CurrentUserLogged;
                            vm.Header = new WantedHeader { Id = user.Id, NickName = user.NickName };
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.News): //news view
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.News))
                    {
                        view = PageFactory.CreateFromViewModel<ComicNewsViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.MyNews): //my News
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.MyNews))
                    {
                        // Id 5000 marks this list. IsPageAlreadyCreated tests the same value to
                        // detect a MyNews page, so the two must change together.
                        var collectionHeader = new CollectionHeader() { Id = 5000, ShowTitle = false, ShowRate = true, Name = Strings.Strings.MyNews, ShowAddButton = true };
                        view = PageFactory.CreateFromViewModel<GenericCollectionItemListViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            // The list is initialized with the Discover collection source before
                            // ForceLoad is set.
                            vm.Initialize(collectionHeader, CommonEnums.TypeGenericCollectionSource.Discover);
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.UserProfile): //UserProfile
                    int userID = 0;
                    int.TryParse(targetID, out userID);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.UserProfile, userID))
                    {
                        view = PageFactory.CreateFromViewModel<UserProfileViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.UserId = userID;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Lists): //Lists
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Lists))
                    {
                        view = PageFactory.CreateFromViewModel<ListsViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.ListDetail): //List detail
                    int listId = 0;
                    int.TryParse(targetID, out listId);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.ListDetail, listId))
                    {
                        var listHeader = new ListBase() { Id = listId };

                        view = PageFactory.CreateFromViewModel<ListDetailViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ListHeader = listHeader;
                            vm.ForceLoad = true;
                            // List details always open with the All filter, whatever filter was
                            // last used.
                            vm.Filter = CommonEnums.ListFilter.All;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.ListComments):
                    int listCommentsId = 0;
                    int.TryParse(targetID, out listCommentsId);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.ListComments, listCommentsId))
                    {
                        var listHeader = new ListBase() { Id = listCommentsId };

                        view = PageFactory.CreateFromViewModel<ListCommentsViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ListHeader = listHeader;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Subscription): //Subscription view
                    // For Subscription, the duplicate check looks at the top of the modal stack
                    // rather than the navigation stack.
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Subscription))
                    {
                        view = PageFactory.CreateFromViewModel<SubscriptionViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.ReadingList): //Reading list
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.ReadingList))
                    {
                        view = PageFactory.CreateFromViewModel<ReadingListViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Raffles): //Raffles
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Raffles))
                    {
                        view = PageFactory.CreateFromViewModel<RafflesViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Activity):
                    int rowid = 0;
                    int.TryParse(targetID, out rowid);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Activity, rowid))
                    {
                        var activity = new Activity { Id = rowid };

                        // The type name is qualified to pick the view model in Core.ViewModel.
                        view = PageFactory.CreateFromViewModel<Core.ViewModel.ActivityDetailViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ActivityDetail = activity;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Publisher):
                    int publisherId = 0;
                    int.TryParse(targetID, out publisherId);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Publisher, publisherId))
                    {
                        // Only the id is filled in, and ForceLoad is not set for publishers.
                        var publisher = new PublisherDetail() { Id = publisherId };

                        view = PageFactory.CreateFromViewModel<PublisherViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.PublisherHeader = publisher;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.FollowRequests):
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.FollowRequests))
                    {
                        view = PageFactory.CreateFromViewModel<FollowRequestsViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.ReadingStatistics):
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.ReadingStatistics))
                    {
                        view = PageFactory.CreateFromViewModel<ReadingStatisticsViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Box):
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Box))
                    {
                        view = PageFactory.CreateFromViewModel<MyBoxViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            vm.ForceLoad = true;
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.Author):
                    int authorId = 0;
                    int.TryParse(targetID, out authorId);

                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Author, authorId))
                    {
                        var author = new Author() { Id = authorId };
                        view = PageFactory.CreateFromViewModel<AuthorDetailViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                            // The author goes through Initialize. The duplicate check later reads
                            // AuthorDetailViewModel.Header.Id.
                            vm.Initialize(author);
                        });
                    }
                    break;
                case (int)(CommonEnums.AppPages.CreateAccount):
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.CreateAccount))
                    {
                        view = PageFactory.CreateFromViewModel<RegisterViewModel>(vm =>
                        {
                            vm.FirstViewInStack = fromNotificationStartup;
                        });
                    }
                    break;
                default: //Discover
                    // Any code not matched above lands here, including Discover itself.
                    if (!IsPageAlreadyCreated(CommonEnums.AppPages.Discover))
                    {
                        // A Discover root ends custom navigation. No initializer is passed, so
                        // FirstViewInStack is not set for this page.
                        CommonSettings.ManageCustomNavigation = false;
                        view = PageFactory.CreateFromViewModel<DiscoverViewModel>();
                    }
                    break;
            }
            return view;
        }

        /// <summary>
        /// Called before normal and modal pushes. It pops only the topmost popup and swallows any
        /// exception, so a failed dismissal never stops the push.
        /// </summary>
        private async Task OnPrePush()
        {
            try
            {
                // Check if popups needs to be cleaned
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports whether the page for the code, and id where one applies, is already the top of
        /// the detail navigation stack. An absent or empty stack counts as not created. Only
        /// Subscription looks at the modal stack instead.
        /// </summary>
        private bool IsPageAlreadyCreated(CommonEnums.AppPages page, int targetId = 0)
        {
            if (FormsNavigation == null || FormsNavigation.NavigationStack.Count == 0)
            {
                return false;
            }

            // Only the top page is compared, so the same page deeper in the stack does not block a
            // new push.
            var currPage = FormsNavigation.NavigationStack[FormsNavigation.NavigationStack.Count - 1];

            // Each id case casts this to its concrete view model type once the view type matches,
            // which relies on that view's binding context being that type.
            ViewModelBase currPageVm = currPage.BindingContext as ViewModelBase;

            switch (page)
            {
                case (CommonEnums.AppPages.Comic):
                    // Example: with a ComicDetailView for id 42 on top, PushAsync(Comic, "42")
                    // returns true here and nothing is pushed. "43" returns false and a new page
                    // is built.
                    return currPage is ComicDetailView && ((ComicDetailViewModel)currPageVm).ComicHeader.Id == targetId;
                case (CommonEnums.AppPages.Collection):
                    return currPage is SerieDetailView && ((SerieDetailViewModel)currPageVm).SerieHeader.Id == targetId;
                case (CommonEnums.AppPages.ComicLibrary):
                    return currPage is MyCollectionView;
                case (CommonEnums.AppPages.Wanted):
                    return currPage is WantedView;
                case (CommonEnums.AppPages.News):
                    return currPage is ComicNewsView;
                case (CommonEnums.AppPages.MyNews):
                    return currPage is GenericCollectionItemListView && ((GenericCollectionItemListViewModel)currPageVm).CollectionHeader.Id == 5000;
                case (CommonEnums.AppPages.UserProfile):
                    return currPage is UserProfileView && ((UserProfileViewModel)currPageVm).UserId == targetId;
                case (CommonEnums.AppPages.Lists):
                    return currPage is ListsView;
                case (CommonEnums.AppPages.ListDetail):
                    return currPage is ListDetailView && ((ListDetailViewModel)currPageVm).ListHeader.Id == targetId;
                case (CommonEnums.AppPages.ListComments):
                    return currPage is ListCommentsView && ((ListCommentsViewModel)currPageVm).ListHeader.Id == targetId;
                case (CommonEnums.AppPages.Subscription):

                    // Subscription is treated as created only when the topmost modal is a
                    // SubscriptionView.
                    if (FormsNavigation.ModalStack.Any() && FormsNavigation.ModalStack[FormsNavigation.ModalStack.Count - 1] is SubscriptionView)
                        return true;
                    else return false;
                case (CommonEnums.AppPages.ReadingList):
                    return currPage is ReadingListView;
                case (CommonEnums.AppPages.Raffles):
                    return currPage is RafflesView;
                case (CommonEnums.AppPages.Activity):
                    return currPage is ActivityDetailView && ((ActivityDetailViewModel)currPageVm).ActivityDetail.Id == targetId;
                case (CommonEnums.AppPages.Publisher):
                    return currPage is PublisherView && ((PublisherViewModel)currPageVm).PublisherHeader.Id == targetId;
                case (CommonEnums.AppPages.FollowRequests):
                    return currPage is FollowRequestsView;
                case (CommonEnums.AppPages.ReadingStatistics):
                    return currPage is ReadingStatisticsView;
                case (CommonEnums.AppPages.Box):
                    return currPage is MyBoxView;
                case (CommonEnums.AppPages.Author):
                    return currPage is AuthorDetailView && ((AuthorDetailViewModel)currPageVm).Header.Id == targetId;
                case (CommonEnums.AppPages.CreateAccount):
                    return currPage is RegisterView;
                case (CommonEnums.AppPages.Discover):
                // Unknown codes are checked against DiscoverView, matching LoadPage's default
                // branch.
                default:
                    return currPage is DiscoverView;
            }
        }
    }
}
