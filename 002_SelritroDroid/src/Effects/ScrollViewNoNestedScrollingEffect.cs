/*
 * Turns off nested scrolling on the NestedScrollView behind a Forms ScrollView when the Core
 * ScrollViewNoNestedScrollingEffect is attached. Its scrolls are then not shared with enclosing
 * scrolling parents.
 */
using System.Linq;
using AndroidX.Core.Widget;
using Selritro.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(Selritro.Droid.Effects.ScrollViewNoNestedScrollingEffect), "ScrollViewNoNestedScrollingEffect")]
namespace Selritro.Droid.Effects
{
    public class ScrollViewNoNestedScrollingEffect : PlatformEffect
    {
        /// <summary>
        /// Method when entering the effect
        /// </summary>
        protected override void OnAttached()
        {
            // Native controls of any other type are ignored.
            if (!(Control is NestedScrollView scrollView))
                return;

            var effect = (Selritro.Core.Effects.ScrollViewNoNestedScrollingEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.ScrollViewNoNestedScrollingEffect);
            // Detaching does not turn nested scrolling back on.
            if (effect != null)
                scrollView.NestedScrollingEnabled = false;
        }

        /// <summary>
        /// Method when exiting the effect
        /// </summary>
        protected override void OnDetached() { }
    }
}
