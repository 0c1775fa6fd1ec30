/*
 * Switches a Lottie animation view to software rendering, but only on Android 7.0 (API 24,
 * BuildVersionCodes.N) and only when the element carries the matching shared effect. Non-Lottie
 * controls return early, and any exception is swallowed, so attaching never fails.
 */
using System.Linq;
using Com.Airbnb.Lottie;
using Android.Net;
using Android.Content;
using Android.OS;
using Java.Nio;
using Xamarin.Forms.Platform.Android;
using PEffects = Selritro.Core.Effects;

namespace Selritro.Droid.Effects
{
    public class AnimationViewFixEffect : PlatformEffect
    {
        PEffects.AnimationViewFixEffect effect;

        protected override void OnAttached()
        {
            try
            {
                var animationView = (Control as LottieAnimationView);
                if (animationView == null)
                {
                    return;
                }

                effect = (PEffects.AnimationViewFixEffect)Element.Effects.FirstOrDefault(item => item is PEffects.AnimationViewFixEffect);
                if (effect != null)
                {
					// The check is exact equality, so 7.1 (N_MR1) and later releases keep whatever
					// render mode the view already has.
					if (Build.VERSION.SdkInt == BuildVersionCodes.N)
					{
						//https://github.com/airbnb/lottie-android/issues/1435
						animationView.SetRenderMode(RenderMode.Software);
					}
				}
            }
            catch
            {
            }
        }

        protected override void OnDetached()
        {
			effect = null;
        }
    }
}
