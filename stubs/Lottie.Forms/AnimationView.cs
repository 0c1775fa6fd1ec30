// Stand-in for the Lottie.Forms package (Com.Airbnb.Xamarin.Forms.Lottie), which no registry here serves:
// a plain view that keeps the animation settings and play state; it renders nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>
    /// What a repeating animation does at its end.
    /// </summary>
    public enum RepeatMode
    {
        Restart,
        Reverse
    }

    /// <summary>
    /// View that plays a Lottie animation.
    /// </summary>
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        public static readonly BindableProperty RepeatCountProperty =
            BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(AnimationView), 0);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(float), typeof(AnimationView), 0f,
                coerceValue: (bindable, value) => Clamp((float)value));

        private static readonly BindablePropertyKey IsAnimatingPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsAnimating), typeof(bool), typeof(AnimationView), false);

        public static readonly BindableProperty IsAnimatingProperty = IsAnimatingPropertyKey.BindableProperty;

        /// <summary>
        /// Animation file name or asset path.
        /// </summary>
        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }

        /// <summary>
        /// Extra plays after the first; int.MaxValue loops.
        /// </summary>
        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        /// <summary>
        /// Position in the animation, 0 to 1.
        /// </summary>
        public float Progress
        {
            get => (float)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            private set => SetValue(IsAnimatingPropertyKey, value);
        }

        public void PlayAnimation()
        {
            IsAnimating = true;
        }

        public void StopAnimation()
        {
            IsAnimating = false;
        }

        private static object Clamp(float value)
        {
            return value < 0f ? 0f : (value > 1f ? 1f : value);
        }
    }
}
