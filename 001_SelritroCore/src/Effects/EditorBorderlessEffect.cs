using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EditorBorderlessEffect : RoutingEffect
    {
        /// <summary>
        /// Painted by the platform effect as the editor's rounded background.
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Starts at zero on every side unless set.
        /// </summary>
        public Thickness Padding { get; set; }

        public EditorBorderlessEffect() : base(EffectIds.EditorBorderlessEffect)
        {

        }
    }
}
