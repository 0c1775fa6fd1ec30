/*
 * Adapts a collections list page to the screen and forwards list interaction to its view model.
 * The constructor measures the display height in device-independent units. On short screens it
 * moves the header title into the nav bar and hides the header. It then wires list and view-model
 * events, and OnDestroyed removes those same handlers. Reaching the last loaded item asks the view
 * model for more, and filter changes switch the filter control's visual state.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCollectionsView : ContentPageBase<MyCollectionsViewModel>
    {
        // Below this height the header is hidden and its title is shown in the nav bar
        static readonly int minFullHeaderHeight = 640;

        public MyCollectionsView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            InitializeAd(mainGrid);
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Pixels divided by density gives device-independent height, so 1200 px at density 2
            // is 600 and hides the header.
            if (mainDisplayInfo.Height / mainDisplayInfo.Density < minFullHeaderHeight)
            {
                navBar.Title = header.Title;
                header.IsVisible = false;
                // Only the top margin changes, to 10, because the header above it is gone.
                titleFilterGrid.Margin = new Thickness(titleFilterGrid.Margin.Left, 10, titleFilterGrid.Margin.Right, titleFilterGrid.Margin.Bottom);
            }
            SetFullHideableNavBar(navBar, seriesList);
            navBar.NavigationCommand = ViewModel.GoBackCommand;

            seriesList.ItemAppearing += SeriesList_ItemAppearing;
            seriesList.ItemTapped += SeriesList_ItemTapped;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Users without unlimited access get the "Basic" filter state and the pro icon.
            if (!ViewModel.CurrentUserLogged.IsUnlimited)
            {
                VisualStateManager.GoToState(currentTitleFilter, "Basic");
                proIcon.IsVisible = true;
            }            
        }

        public override void OnDestroyed(bool clearContext = false)
        {
            // Detaches all three handlers attached in the constructor.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            seriesList.ItemAppearing -= SeriesList_ItemAppearing;
            seriesList.ItemTapped -= SeriesList_ItemTapped;
            base.OnDestroyed(true);
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ViewModel.CurrentTitleFilter))
            {
                UpdateCurrentTitleFilter();
            }
        }

        void SeriesList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // No more loading while busy or with no collections, which also keeps the index below
            // from being -1.
            if (ViewModel.IsBusy || ViewModel.Collections == null || ViewModel.Collections.Count == 0)
            {
                return;
            }

            // This compares by reference with the last loaded item, so it fires only when the
            // final row appears.
            if (e.Item == ViewModel.Collections[ViewModel.Collections.Count - 1])
            {
                // Bottom!!
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void SeriesList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The selection is cleared before the tapped item is passed to ItemSelectedCommand.
            seriesList.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }

        void UpdateCurrentTitleFilter()
        {
            // A null or empty filter counts as no filter.
            if(!string.IsNullOrEmpty(ViewModel.CurrentTitleFilter))
            {
                VisualStateManager.GoToState(currentTitleFilter, "FilterActive");
            }
            else
            {
                VisualStateManager.GoToState(currentTitleFilter, "NoFilter");
            }
        }

    }
}
