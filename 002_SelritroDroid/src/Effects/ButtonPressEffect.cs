/*
 * Gives an element's native control a ripple background chosen by the RippleShape of the attached
 * Core ButtonPressEffect. It loads one of four drawable resources by file name. The background is
 * set once on attach and stays after detach. Failures are logged to the console.
 */
using System.Linq;
using AndroidX.Core.Content.Resources;
using Selritro.Core.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Selritro.Core.Common.CommonFunctions;

namespace Selritro.Droid.Effects
{
    public class ButtonPressEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var element = Control;

                // Without a native control there is nothing to style.
                if (element == null) { return; }

                var effect = (Selritro.Core.Effects.ButtonPressEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.ButtonPressEffect);

                if (effect != null)
                {
                    // Each case looks up the drawable id by file name through the application
                    // context and inflates it with the current activity's Resources. CircleDark
                    // and any unlisted shape share the circle_ripple_dark branch.
                    switch (effect.RippleShape)
                    {
                        case CommonEnums.RippleShape.RectangleDark:
                            element.Background = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, global::Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableId(Android.App.Application.Context, "rectangle_ripple_dark.xml"), null);
                            break;
                        case CommonEnums.RippleShape.RectangleLight:
                            element.Background = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, global::Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableId(Android.App.Application.Context, "rectangle_ripple_light.xml"), null);
                            break;
                        case CommonEnums.RippleShape.CircleLight:
                            element.Background = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, global::Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableId(Android.App.Application.Context, "circle_ripple_light.xml"), null);
                            break;
                        case CommonEnums.RippleShape.CircleDark:
                        default:
                            element.Background = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, global::Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableId(Android.App.Application.Context, "circle_ripple_dark.xml"), null);
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Detaching does not restore the previous background.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
