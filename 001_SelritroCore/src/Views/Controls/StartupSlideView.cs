/*
 * Shows one onboarding slide as a two-row grid, with a title above a Lottie animation, and plays
 * the animation only while the slide is the current one. The bound Slide supplies the text, the
 * animation and its Index. CurrentPosition is compared with that Index whenever either the binding
 * context or the position changes, because either can arrive first. A matching position starts
 * playback, and any other position stops the animation and rewinds it.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Lottie.Forms;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class StartupSlideView : Grid
    {
        private readonly Label title;
        private readonly AnimationView animation;

        /// <summary>
        /// Create StartupSlideView instance 
        /// </summary>
        public StartupSlideView()
        {

            // The width is fixed at 300 so long titles wrap, and the font shrinks from 28 to 26 on
            // screens narrower than 360 units.
            title = new Label
            {
                WidthRequest = 300,
                TextColor = Color.White,
                FontSize = CommonSettings.Screenwidth < 360 ? 26 : 28,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                title.FontFamily = "sans-serif-medium";
            }
            else
            {
                title.FontAttributes = FontAttributes.Bold;
            }

            // Row 0 is the auto-sized title row and row 1 gives the rest of the height to the
            // animation, as defined below.
            SetRow(title, 0);

            animation = new AnimationView
            {
                RepeatMode = RepeatMode.Reverse
            };
            animation.Effects.Add(new AnimationViewFixEffect());

            SetRow(animation, 1);

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowSpacing = 20;
            Padding = new Thickness(16, 0, 16, 40);

            Children.Add(title);
            Children.Add(animation);
        }

        /// <summary>
        /// The default of -1 means no slide counts as current until the position is set.
        /// </summary>
        public static readonly BindableProperty CurrentPositionProperty
            = BindableProperty.Create(nameof(CurrentPosition), typeof(int), typeof(StartupSlideView), -1, propertyChanged: OnCurrentPositionPropertyChanged);

        public int CurrentPosition
        {
            get => (int)GetValue(CurrentPositionProperty);
            set => SetValue(CurrentPositionProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is Slide slide)
            {
                title.Text = slide.Title;
                animation.Animation = slide.Image;
                // This covers a position that was set before the slide arrived, because the
                // position callback does nothing without a Slide context.
                if (CurrentPosition == slide.Index)
                {
                    animation.PlayAnimation();
                }
            }
        }

        static void OnCurrentPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is StartupSlideView view)
            {
                if (view.BindingContext is Slide slide)
                {
                    if (view.CurrentPosition == slide.Index)
                    {
                        view.animation.PlayAnimation();

                    }
                    else
                    {
                        view.animation.StopAnimation();
                        // Progress is set to 0.01 first so that the final assignment of 0 is a
                        // different value, even when progress was already 0.
                        view.animation.Progress = 0.01f;
                        view.animation.Progress = 0;
                    }
                }
            }
        }
    }

}
