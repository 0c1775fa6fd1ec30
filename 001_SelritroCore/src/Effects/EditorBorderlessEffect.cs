using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EditorBorderlessEffect : RoutingEffect
    {
        /// <summary>
        /// Starts at zero on every side unless set.
        /// </summary>
        public Thickness Padding { get; set; }
    }
}
