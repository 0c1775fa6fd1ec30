/*
 * Shows the reading list, marks a tapped entry as read through the view model, and builds in code
 * an empty-state area and a floating options menu whenever the view model reports a change. When
 * the empty state is shown and unread items remain, a swipeable tutorial carousel is built. It
 * auto-advances on a background loop that a CancellationTokenSource stops when the user swipes,
 * the page detaches or the empty state is cleared. Otherwise an all-read message is built.
 * OnAttached and OnDetached pair every event subscription, and the built views live in fields that
 * ClearEmptyStates resets.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingListView : Base.ContentPageBase<ReadingListViewModel>
    {
        /// <summary>
        /// The tutorial container, carousel and start button are created together in
        /// BuildReadingListTutorial and nulled together in ClearEmptyStates; a non-null container
        /// is what blocks a rebuild.
        /// </summary>
        Grid emptyStateTutorialContainer;
        CarouselView emptyStateTutorial;
        /// <summary>
        /// Belongs to the running auto-scroll loop; it is cancelled on detach, on clear, or when
        /// the user moves the carousel.
        /// </summary>
        CancellationTokenSource automaticTutorialTokenSource;
        /// <summary>
        /// Last position the auto-scroll loop set, cycling 0 to 2; PositionChanged compares against
        /// it to tell automatic moves from user swipes.
        /// </summary>
        int currentAutoPosition;
        Button startReadingList;
        Controls.EmptyStateControlView emptyStateAllRead;

        /// <summary>
        /// Created on the first ShowDialogMenu change and reused afterwards.
        /// </summary>
        Controls.FloatingMenuView menu;

        public ReadingListView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        protected override void OnAttached()
        {
            // The handlers attached here mirror those removed in OnDetached, so the two lists must
            // stay in step or handlers stay subscribed or fire twice.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            readinglist.ItemTapped += Readinglist_ItemTapped;

            // The fields survive a detach, so a tutorial built earlier is rewired here and its
            // scrolling restarts if the tutorial case still holds.
            if (emptyStateTutorial != null)
            {
                emptyStateTutorial.PositionChanged += EmptyStateTutorial_PositionChanged;

                if (ViewModel.ShowEmptyListState && ViewModel.ReadingList.UnreadCount > 0)
                    StartAutomaticTutorialScroll();
            }
        }

        protected override void OnDetached()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            readinglist.ItemTapped -= Readinglist_ItemTapped;

            if (emptyStateTutorial != null)
            {
                emptyStateTutorial.PositionChanged -= EmptyStateTutorial_PositionChanged;

                // Stops the auto-scroll loop so it no longer sets Position on a page that has been
                // detached.
                if (automaticTutorialTokenSource != null)
                    automaticTutorialTokenSource.Cancel(true);
            }
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are matched as plain strings, so renaming either property in the view
            // model silently stops these updates.
            if (e.PropertyName == "ShowEmptyListState")
                UpdateEmptyState();
            else if (e.PropertyName == "ShowDialogMenu")
                BuildMenu();
        }

        private void Readinglist_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection first keeps the tapped row from staying highlighted, and the
            // tapped item itself goes to MarkReadCommand.
            readinglist.SelectedItem = null;
            ViewModel.MarkReadCommand.Execute(e.Item);
        }

        private void UpdateEmptyState()
        {
            // Three outcomes: unread items left gives the tutorial, none left gives the all-read
            // message, and a hidden empty state tears down both.
            if (ViewModel.ShowEmptyListState)
            {
                if (ViewModel.ReadingList.UnreadCount > 0)
                    BuildReadingListTutorial();
                else
                    BuildAllReadEmptyState();
            }
            else
                ClearEmptyStates();

        }

        #region EmptyStates

        private void BuildReadingListTutorial()
        {
            // Repeated ShowEmptyListState notifications would otherwise rebuild the carousel and
            // start another scroll loop; ClearEmptyStates resets this guard.
            if (emptyStateTutorialContainer == null)
            {
				var indicator = new IndicatorView
                {
                    Margin = new Thickness(0, 0, 0, 16),
                    VerticalOptions = LayoutOptions.End,
                    IndicatorSize = 8,
                    IndicatorColor = ColorHelper.Theme("EmptyReadingListStepIndicator"),
                    SelectedIndicatorColor = ColorHelper.Theme("EmptyReadingListSelectedStepIndicator")
                };
				
                // Each page binds the Image, Title and Message of one item in EmptyStateTutorial.
                emptyStateTutorial = new CarouselView
                {
                    IsSwipeEnabled = true,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    ItemsSource = ViewModel.EmptyStateTutorial,
                    IndicatorView = indicator,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var image = new Controls.EmptyStateControlView() { ImageHeight = 175, Margin = new Thickness(0,0,0,36) };
                        image.SetBinding(Controls.EmptyStateControlView.ImageProperty, new Binding("Image"));
                        image.SetBinding(Controls.EmptyStateControlView.TitleProperty, new Binding("Title"));
                        image.SetBinding(Controls.EmptyStateControlView.MessageProperty, new Binding("Message"));

                        return new ContentView { Content = image };
                    })
                };
                // The carousel and indicator share row 0, and the indicator, aligned to the end
                // and added later, sits over the carousel's bottom edge.
                Grid.SetRow(emptyStateTutorial, 0);
                Grid.SetRow(indicator, 0);

                startReadingList = new Button()
                {
                    BackgroundColor = (Color)Application.Current.Resources["HighlightRed"],
                    HeightRequest = 36,
                    Padding = new Thickness(25, 0, 25, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    CornerRadius = 2,
                    TextColor = Color.White,
                    Text = Strings.Strings.LetsGoUpper,
                    Command = ViewModel.NavigateToPendingCommand
                };
                // Android gets a medium font family instead of bold; other platforms use bold
                // attributes.
                if (Device.RuntimePlatform == "Android")
                {
                    startReadingList.FontFamily = "sans-serif-medium";
                    startReadingList.FontAttributes = FontAttributes.None;
                }
                else
                {
                    startReadingList.FontAttributes = FontAttributes.Bold;
                }
                
                Grid.SetRow(startReadingList, 1);
                
                emptyStateTutorialContainer = new Grid {
                    RowSpacing = 15,
                    HeightRequest = 500,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 80),
                    RowDefinitions = {
                        new RowDefinition() { Height = GridLength.Star },
                        new RowDefinition() { Height = 36 },
                    }
                };
                emptyStateTutorialContainer.Children.Add(emptyStateTutorial);
                emptyStateTutorialContainer.Children.Add(indicator);
                emptyStateTutorialContainer.Children.Add(startReadingList);

                // Replaces whatever the container held, including an all-read view.
                emptyStateContainer.Content = emptyStateTutorialContainer;

                // This subscription covers the first build; OnAttached covers later reattachments.
                emptyStateTutorial.PositionChanged += EmptyStateTutorial_PositionChanged;

                StartAutomaticTutorialScroll();
            }
        }

        private void BuildAllReadEmptyState()
        {
            // Like the tutorial, the all-read view is built once until ClearEmptyStates resets it.
            if (emptyStateAllRead == null)
            {
                emptyStateAllRead = new Controls.EmptyStateControlView() {
                    Margin = new Thickness(0, 60, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    ImageHeight = 193,
                    Image = "empty_reading_list.png",
                    Title = Strings.Strings.ReadingListEmptyTitle,
                    Message = Strings.Strings.ReadingListEmpty
                };
                emptyStateContainer.Content = emptyStateAllRead;
            }
        }

        private void ClearEmptyStates()
        {
            // The null check covers a clear that happens before any scrolling has started.
            automaticTutorialTokenSource?.Cancel(true);

            emptyStateContainer.Content = null;
            // Nulling these fields lets the next UpdateEmptyState build fresh views.
            emptyStateTutorialContainer = null;
            if (emptyStateTutorial != null)
            {
                emptyStateTutorial.PositionChanged -= EmptyStateTutorial_PositionChanged;

                emptyStateTutorial = null;
            }
            startReadingList = null;
            emptyStateAllRead = null;
        }

        void EmptyStateTutorial_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Automatic moves land on currentAutoPosition and are ignored. Any other position
            // means the user swiped. For example, after the loop sets 1 and the user swipes to 2,
            // 2 differs from 1, so the loop is cancelled.
            if (automaticTutorialTokenSource != null && e.CurrentPosition != currentAutoPosition)
                automaticTutorialTokenSource.Cancel(true);
        }

        async void StartAutomaticTutorialScroll()
        {
            try
            {
                // A fresh source per call means an earlier cancellation does not stop the new
                // loop.
                automaticTutorialTokenSource = new CancellationTokenSource();
                CancellationToken ct = automaticTutorialTokenSource.Token;
                // Passing ct to Task.Run also skips the work if cancellation comes first, and the
                // cancellation exception is swallowed below.
                await Task.Run(() => AutomaticTutorialScroll(ct), ct);
            }
            catch (Exception)
            {

            }
        }

        async void AutomaticTutorialScroll(CancellationToken ct)
        {
            try
            {
                // The carousel may already be cleared by the time this runs on the thread pool, so
                // the loop cancels itself and stops.
                if (emptyStateTutorial == null)
                {
                    automaticTutorialTokenSource.Cancel(true);
                    return;
                }
                // An initial 2 second wait plus the 8 second loop delay puts the first advance
                // about 10 seconds after start.
                if (!ct.IsCancellationRequested)
                    await Task.Delay(2000, ct);

                while (!ct.IsCancellationRequested)
                {
                    // A cancelled Task.Delay throws, which ends the loop through the catch block.
                    await Task.Delay(8000, ct);
                    ct.ThrowIfCancellationRequested();

                    // Advances 0 to 1 to 2 and then wraps, so from 2 the next position is 0.
                    if (currentAutoPosition == 2)
                        currentAutoPosition = 0;
                    else
                        currentAutoPosition++;

                    // Position must be set on the UI thread. The null check repeats because
                    // ClearEmptyStates may null the carousel between scheduling and running.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (emptyStateTutorial != null)
                            emptyStateTutorial.Position = currentAutoPosition;
                    });
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Menu

        private void BuildMenu()
        {
            // The first call builds and adds the menu; later calls only refresh option visibility.
            if (menu == null)
            {
                var options = new System.Collections.Generic.List<Controls.MenuOption>();

                var opt = new Controls.MenuOption() { Name = "EditReadingObjective", Caption = Strings.Strings.EditObjective, Icon = @"mopt_set_goal.png" };
                options.Add(opt);

                opt = new Controls.MenuOption() { Name = "Help", Caption = Strings.Strings.Help, Icon = "mopt_help.png" };
                options.Add(opt);

                opt = new Controls.MenuOption() { Name = "Remove", Caption = Strings.Strings.RemoveFromReadingList, Icon = "mopt_delete.png" };
                options.Add(opt);

                menu = new Controls.FloatingMenuView
                {
                    Items = options,
                    SelectedOptionCommand = ViewModel.OptionSelectedCommand
                };

                UpdateMenuVisibilities();

                // Spanning two rows of contentGrid lets the menu overlay the page content.
                Grid.SetRow(menu, 0);
                Grid.SetRowSpan(menu, 2);

                contentGrid.Children.Add(menu);
            }
            else
                UpdateMenuVisibilities();

            // Runs on both paths, so the menu always follows the current ShowDialogMenu value.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }

        private void UpdateMenuVisibilities()
        {
            // Options are matched by the Name strings given in BuildMenu, so both places must use
            // the same names.
            foreach (var option in menu.Items)
            {
                switch (option.Name)
                {
                    // Edit objective and help follow ShowDefaultMenu, while remove follows
                    // ShowComicMenu.
                    case "EditReadingObjective":
                        option.IsVisible = ViewModel.ShowDefaultMenu;
                        break;
                    case "Help":
                        option.IsVisible = ViewModel.ShowDefaultMenu;
                        break;
                    case "Remove":
                        option.IsVisible = option.IsVisible = ViewModel.ShowComicMenu;
                        break;
                }
            }
        }

        #endregion
    }
}
