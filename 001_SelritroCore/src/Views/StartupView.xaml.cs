using System;
using System.Threading;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class StartupView : ContentPageBase<StartupViewModel>
    {
        /// <summary>
        /// Stays null until auto-scroll first starts, so OnCreated starts the auto-scroll loop at
        /// most once per page instance.
        /// </summary>
        private CancellationTokenSource carouselAutoScrollTokenSource;
        /// <summary>
        /// Last position set by auto-scroll, which PositionChanged uses to tell automatic moves
        /// from user swipes.
        /// </summary>
        private int currentAutoPosition;

        public StartupView (IViewModel vm) : base(vm)
        {
            InitializeComponent();

            carousel.PositionChanged += Carousel_PositionChanged;
        }

        ~StartupView() => carousel.PositionChanged -= Carousel_PositionChanged;

        public override void OnCreated()
        {
            base.OnCreated();
            if (carouselAutoScrollTokenSource == null)
            {
                InitializeCarouselAutoScroll();
            }
        }

        private void Carousel_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // A position change that differs from the automatic one is a user swipe and stops
            // auto-scroll for good. For example, auto-scroll sets 1 and the user swipes to 2.
            if (carouselAutoScrollTokenSource != null && e.CurrentPosition != currentAutoPosition)
            {
                carouselAutoScrollTokenSource.Cancel(true);
            }
        }

        private async void InitializeCarouselAutoScroll()
        {
            try
            {
                carouselAutoScrollTokenSource = new CancellationTokenSource();
                var ct = carouselAutoScrollTokenSource.Token;

                // The token is also passed to Task.Run so the work never starts if it is already
                // cancelled. The empty catch absorbs the cancellation exception.
                await Task.Run(() => CarouselAutoScroll(ct), ct);
            }
            catch (Exception)
            {
            }
        }

        private async void CarouselAutoScroll(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested && !IsDisappearing)
                {
                    await Task.Delay(4000, ct);
                    // Catches a cancel that arrives right after the delay finishes, so the
                    // position is not moved once more.
                    ct.ThrowIfCancellationRequested();
                    if (!IsDisappearing)
                    {
                        // Cycles 0, 1, 2, then back to 0.
                        if (currentAutoPosition == 2)
                        {
                            currentAutoPosition = 0;
                        }
                        else
                        {
                            currentAutoPosition++;
                        }

                        // The loop runs off the UI thread, so the carousel is updated on the main
                        // thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            carousel.Position = currentAutoPosition;
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
