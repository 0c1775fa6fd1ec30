// Part of the phone's stand-in (stubs/Selritro.Host): what the Android renderers do for the app's
// pages, and no more: pages become platform-enabled as they are shown and are laid out at a phone's
// screen size, images report that their source has loaded, scroll views scroll where they are asked
// to and say so, pages get OnAppearing and OnDisappearing on push, pop, modal and MainPage/Detail
// changes, and alerts and action sheets are answered as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Selritro.Host
{
    public sealed class RendererStandIn
    {
        /// <summary>
        /// A phone's screen, in Forms units.
        /// </summary>
        private static readonly Rectangle Screen = new Rectangle(0, 0, 360, 640);

        private readonly Application app;
        private readonly HashSet<NavigationPage> watchedNavigationPages = new HashSet<NavigationPage>();
        private readonly HashSet<MasterDetailPage> watchedMasterDetailPages = new HashSet<MasterDetailPage>();
        private readonly Queue<string> actionSheetAnswers = new Queue<string>();
        private readonly ConditionalWeakTable<Element, object> watchedElements = new ConditionalWeakTable<Element, object>();
        private bool droppingModals;

        /// <summary>
        /// Raised with each page as it comes on screen.
        /// </summary>
        public event EventHandler<Page> PageShown;

        /// <summary>
        /// Alerts and action sheets shown, as "title: message".
        /// </summary>
        public List<string> Alerts { get; } = new List<string>();

        public RendererStandIn(Application app)
        {
            this.app = app;
            app.DescendantAdded += (s, e) => Realize(e.Element);
            app.ModalPushing += (s, e) => Realize(e.Modal);
            app.ModalPushed += (s, e) =>
            {
                Disappear(BelowTopModal());
                Appear(e.Modal);
            };
            app.ModalPopped += (s, e) =>
            {
                if (!droppingModals)
                {
                    Disappear(e.Modal);
                    Appear(TopPage());
                }
            };
            app.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && app.MainPage != null)
                {
                    if (HasModal())
                    {
                        DropModals();
                    }
                    else
                    {
                        Disappear(app.MainPage);
                    }
                }
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && app.MainPage != null)
                {
                    Realize(app.MainPage);
                    if (!HasModal())
                    {
                        Appear(app.MainPage);
                    }
                }
            };

            var popups = PopupNavigation.Instance as PopupNavigationStack;
            if (popups != null)
            {
                popups.Pushing += (s, e) => Realize(e.Page);
            }

            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) =>
            {
                Alerts.Add($"{args.Title}: {args.Message}");
                args.SetResult(true);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, args) =>
            {
                Alerts.Add($"{args.Title}: {string.Join(" | ", args.Buttons ?? Enumerable.Empty<string>())}");
                args.SetResult(actionSheetAnswers.Count > 0 ? actionSheetAnswers.Dequeue() : args.Cancel);
            });
        }

        /// <summary>
        /// The next action sheet is answered with this button, as a user's tap; otherwise it is cancelled.
        /// </summary>
        public void QueueActionSheetAnswer(string button)
        {
            actionSheetAnswers.Enqueue(button);
        }

        /// <summary>
        /// Stops answering alerts, so a new stand-in can take over.
        /// </summary>
        public void Detach()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
        }

        /// <summary>
        /// What a renderer does for the page the App shows when it is created.
        /// </summary>
        public void Show(Page page)
        {
            Realize(page);
            Appear(page);
        }

        /// <summary>
        /// The page a user sees now: the top popup, else the top modal, else MainPage with its Detail
        /// and CurrentPage.
        /// </summary>
        public Page CurrentPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            return popups.Count > 0 ? popups[popups.Count - 1] : Innermost(TopPage());
        }

        private static Page Innermost(Page page)
        {
            while (true)
            {
                if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                {
                    page = navigationPage.CurrentPage;
                }
                else if (page is MasterDetailPage masterDetail && masterDetail.Detail != null)
                {
                    page = masterDetail.Detail;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// A new MainPage gets a new platform on Android, which holds no modal pages: the modal on screen
        /// disappears and the stack is emptied (with no platform behind it, Forms pops at once).
        /// </summary>
        private void DropModals()
        {
            Disappear(TopPage());
            droppingModals = true;
            while (HasModal())
            {
                app.MainPage.Navigation.PopModalAsync(false);
            }

            droppingModals = false;
        }

        private bool HasModal()
        {
            return app.MainPage != null && app.MainPage.Navigation.ModalStack.Count > 0;
        }

        private Page TopPage()
        {
            return HasModal() ? app.MainPage.Navigation.ModalStack.Last() : app.MainPage;
        }

        private Page BelowTopModal()
        {
            var modals = app.MainPage.Navigation.ModalStack;
            return modals.Count > 1 ? modals[modals.Count - 2] : app.MainPage;
        }

        private bool IsOnScreen(Page page)
        {
            for (var shown = TopPage(); shown != null;)
            {
                if (shown == page)
                {
                    return true;
                }

                if (shown is NavigationPage navigationPage)
                {
                    shown = navigationPage.CurrentPage;
                }
                else if (shown is MasterDetailPage masterDetail)
                {
                    shown = masterDetail.Detail;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        private void Realize(Element root)
        {
            if (root is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }

            if (root is NavigationPage navigationPage && watchedNavigationPages.Add(navigationPage))
            {
                navigationPage.Pushed += (s, e) =>
                {
                    if (IsOnScreen(navigationPage))
                    {
                        var stack = navigationPage.Navigation.NavigationStack;
                        if (stack.Count > 1)
                        {
                            Disappear(stack[stack.Count - 2]);
                        }

                        Appear(e.Page);
                    }
                };
                navigationPage.Popped += (s, e) =>
                {
                    if (IsOnScreen(navigationPage))
                    {
                        Disappear(e.Page);
                        Appear(navigationPage.CurrentPage);
                    }
                };
                navigationPage.PoppedToRoot += (s, e) =>
                {
                    if (IsOnScreen(navigationPage))
                    {
                        Appear(navigationPage.CurrentPage);
                    }
                };
            }

            if (root is MasterDetailPage masterDetailPage && watchedMasterDetailPages.Add(masterDetailPage))
            {
                masterDetailPage.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail) && masterDetailPage.Detail != null && IsOnScreen(masterDetailPage))
                    {
                        Disappear(masterDetailPage.Detail);
                    }
                };
                masterDetailPage.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail) && masterDetailPage.Detail != null && IsOnScreen(masterDetailPage))
                    {
                        Realize(masterDetailPage.Detail);
                        Appear(masterDetailPage.Detail);
                    }
                };
            }

            // An image's renderer reports loading, then loaded, for each source it is given.
            if (root is Image image && watchedElements.TryAdd(image, null))
            {
                image.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == Image.SourceProperty.PropertyName)
                    {
                        Load(image);
                    }
                };
                Load(image);
            }

            // A scroll view's renderer scrolls where it is asked to, then reports that it has finished.
            if (root is ScrollView scrollView && watchedElements.TryAdd(scrollView, null))
            {
                scrollView.ScrollToRequested += (s, e) =>
                {
                    var controller = (IScrollViewController)scrollView;
                    var position = e.Mode == ScrollToMode.Element
                        ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position)
                        : new Point(e.ScrollX, e.ScrollY);
                    controller.SetScrolledPosition(position.X, position.Y);
                    controller.SendScrollFinished();
                };
            }

            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
            {
                Realize(child);
            }
        }

        private static void Load(Image image)
        {
            if (image.Source != null)
            {
                ((IImageController)image).SetIsLoading(true);
                ((IImageController)image).SetIsLoading(false);
            }
        }

        private void Appear(Page page)
        {
            if (page == null)
            {
                return;
            }

            SendAppearing(page);
            var shown = Innermost(page);
            shown.Layout(Screen);
            PageShown?.Invoke(this, shown);
        }

        private static void SendAppearing(Page page)
        {
            ((IPageController)page).SendAppearing();

            // A MasterDetailPage does not pass appearing on to its pages; the renderer does.
            if (page is MasterDetailPage masterDetail)
            {
                SendAppearing(masterDetail.Master);
                SendAppearing(masterDetail.Detail);
            }
        }

        private static void Disappear(Page page)
        {
            if (page == null)
            {
                return;
            }

            ((IPageController)page).SendDisappearing();
            if (page is MasterDetailPage masterDetail)
            {
                Disappear(masterDetail.Master);
                Disappear(masterDetail.Detail);
            }
        }
    }
}
