/*
 * A Xamarin.Forms header layout that shows or hides two indicator boxes from the view model's
 * HasNewReleases and HasNewActivity flags. The view-model constructor subscribes to
 * PropertyChanged and the finalizer unsubscribes. Both the binding-context override and the
 * property handler pass a flag to UpdateIndicatorVisibility, which pops an indicator in with a
 * scale animation or hides it at once.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscoverHeaderView : StackLayout
    {
        // PROPERTIES
        public DiscoverViewModel ViewModel { get; set; }

        // CONSTRUCTORS
        public DiscoverHeaderView()
        {
            InitializeComponent();
        }

        public DiscoverHeaderView(DiscoverViewModel viewModel)
        {
            ViewModel = viewModel;
            // The parameterless constructor leaves ViewModel null, so the members that read it
            // must allow for that.
            ViewModel.PropertyChanged += Vm_PropertyChanged;
            InitializeComponent();
        }

        ~DiscoverHeaderView()
        {
            if (ViewModel != null)
                ViewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        protected override async void OnBindingContextChanged()
        {
            // Only true flags are acted on here, so a flag that is false at this point leaves its
            // indicator as it already was.
            if (ViewModel?.HasNewReleases == true)
            {
                await UpdateIndicatorVisibility(newReleasesIndicator, ViewModel.HasNewReleases);
            }
            if (ViewModel?.HasNewActivity == true)
            {
                await UpdateIndicatorVisibility(newActivitiesIndicator, ViewModel.HasNewActivity);
            }

            base.OnBindingContextChanged();
        }

        // METHODS
        private async void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names are matched as literal strings, so renaming either view-model
            // property silently stops these updates.
            if (e.PropertyName == "HasNewReleases")
            {
                await UpdateIndicatorVisibility(newReleasesIndicator, ViewModel.HasNewReleases);
            }
            else if (e.PropertyName == "HasNewActivity")
            {
                await UpdateIndicatorVisibility(newActivitiesIndicator, ViewModel.HasNewActivity);
            }
        }

        private async Task UpdateIndicatorVisibility(BoxView indicator, bool show)
        {
            if (show)
            {
                // Skipping an indicator that is already visible keeps repeated true notifications
                // from replaying the animation.
                if (!indicator.IsVisible)
                {
                    if (ViewModel.IsBusy && Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(200);
                    }
                    // Scale is zeroed before the indicator becomes visible, so it does not show at
                    // its old size before the first animation frame.
                    indicator.Scale = 0;
                    indicator.IsVisible = true;
                    var showAnimation = new Animation();
                    // Over 800 ms, the first half grows the scale from 0 to 1.25 and the second
                    // half settles it from 1.25 back to 1, giving an overshoot.
                    showAnimation.Add(0, 0.5, new Animation(v => indicator.Scale = v, 0, 1.25, Easing.CubicInOut));
                    showAnimation.Add(0.5, 1, new Animation(v => indicator.Scale = v, 1.25, 1, Easing.CubicInOut));
                    // The animation name includes the indicator's Id, so the two indicators get
                    // distinct animation names.
                    showAnimation.Commit(this, $"show{indicator.Id}", length: 800, easing: Easing.CubicInOut);
                }
            }
            else
            {
                if (indicator.IsVisible)
                {
                    // Hiding resets the scale to 0, so the next show starts from zero as well.
                    indicator.Scale = 0;
                    indicator.IsVisible = false;
                }
            }
        }
    }
}
