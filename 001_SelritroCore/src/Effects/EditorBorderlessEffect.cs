using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EditorBorderlessEffect : RoutingEffect
    {
        /// <summary>
        /// Resolves to the platform effect registered under this id.
        /// </summary>
        public EditorBorderlessEffect() : base(EffectIds.EditorBorderlessEffect)
        {

        }

        /// <summary>
        /// Starts at zero on every side unless set.
        /// </summary>
        public Thickness Padding { get; set; }

        /// <summary>
        /// Background of the native editor once its border is removed.
        /// </summary>
        public Color BackgroundColor { get; set; }
    }
}
