// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: animation settings a popup carries.
// Nothing is rendered here, so the settings are only stored for a host to read.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// Timing of a popup's entry and exit.
    /// </summary>
    public interface IPopupAnimation
    {
        uint DurationIn { get; }

        uint DurationOut { get; }

        Easing EasingIn { get; }

        Easing EasingOut { get; }

        bool HasBackgroundAnimation { get; }
    }

    /// <summary>
    /// Popup that grows from ScaleIn to 1 on entry and shrinks to ScaleOut on exit.
    /// </summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;

        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.SinOut;

        public Easing EasingOut { get; set; } = Easing.SinIn;

        public bool HasBackgroundAnimation { get; set; } = true;
    }
}
