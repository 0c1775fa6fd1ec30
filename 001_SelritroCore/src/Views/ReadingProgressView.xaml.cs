/*
 * Shows a carousel of the view model's months and a motivational message above readThisYear. Once
 * the view model loads, the carousel is filled and jumped to its last month, and only then do
 * carousel moves pass the chosen position to the view model's SelectMonth. Between attach and
 * detach, changes to MotivationalText show or hide the message, moving readThisYear up into the
 * freed space when the message is hidden.
 */
using System.Threading.Tasks;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingProgressView
    {
        #region Fields

        /// <summary>
        /// Stays false until OnViewModelLoaded has set up the carousel, so position changes made
        /// before then do not reach the view model.
        /// </summary>
        bool carouselInitialized;

        #endregion

        #region Lifecycle

        public ReadingProgressView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        #endregion

        #region BaseView overrides

        protected override void OnAttached()
        {
            // Paired with the removal in OnDetached so the view stops reacting to view model
            // changes while detached.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDetached()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ReadingProgressViewModel.MotivationalText))
            {
                UpdateMotivationalText();
            }
        }

        protected override void OnViewModelLoaded(bool isRefresh)
        {
            carousel.ItemsSource = ViewModel.Months;

            // Animation is off and the carousel is hidden while it jumps, so the move to the last
            // month is not seen; with 12 months, Position becomes 11.
            carousel.IsScrollAnimated = false;
            carousel.IsVisible = false;
            carousel.Position = ViewModel.Months.Count - 1;

            carousel.IsScrollAnimated = true;
            carousel.IsVisible = true;

            // Set before the explicit refresh below, which the flag check would otherwise ignore.
            carouselInitialized = true;
            RefreshSelectedMonth(carousel.Position);
            // The initial message state is applied at once, without animation.
            UpdateMotivationalText(false);
        }

        #endregion

        #region Actions

        void Carousel_PositionSelected(object sender, PositionChangedEventArgs e)
        {
            RefreshSelectedMonth(e.CurrentPosition);
        }

        #endregion

        #region Data handling

        void RefreshSelectedMonth(int selectedPosition)
        {
            if (carouselInitialized)
            {
                ViewModel.SelectMonth(selectedPosition);
            }
        }

        void UpdateMotivationalText(bool animate = true)
        {
            if (!string.IsNullOrEmpty(ViewModel.MotivationalText))
            {
                motivationalMessage.Text = ViewModel.MotivationalText;

                // Only a fully hidden message is faded in; an opacity partway through a fade
                // matches neither branch, so nothing moves.
                if (motivationalMessage.Opacity == 0)
                {
                    if (animate)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The slide starts at once and the fade starts 100 ms later, each
                            // lasting 200 ms.
                            Parallel.Invoke(async () =>
                            {
                                await Task.Delay(100);
                                await motivationalMessage.FadeTo(1, 200, Easing.CubicInOut);
                            }, async () =>
                            {
                                await readThisYear.TranslateTo(0, 0, 200, Easing.CubicInOut);
                            });
                        });
                    }
                    else
                    {
                        motivationalMessage.Opacity = 1;
                        readThisYear.TranslationY = 0;
                    }
                }
            }
            else if (motivationalMessage.Opacity == 1)
            {
                if (animate)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Parallel.Invoke(async () =>
                        {
                            await motivationalMessage.FadeTo(0, 200, Easing.CubicInOut);
                        }, async () =>
                        {
                            await Task.Delay(100);
                            // Moves readThisYear up by the message height plus the container
                            // spacing; for example, 40 + 10 gives -50.
                            await readThisYear.TranslateTo(0, -(motivationalMessage.Height + messageContainer.Spacing), 200, Easing.CubicInOut);
                        });
                    });
                }
                else
                {
                    motivationalMessage.Opacity = 0;
                    readThisYear.TranslationY = -(motivationalMessage.Height + messageContainer.Spacing);
                }
            }
        }

        #endregion
    }
}
