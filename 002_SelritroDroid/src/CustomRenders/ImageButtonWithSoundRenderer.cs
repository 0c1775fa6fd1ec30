/*
 * Image button renderer whose only change is to turn on Android click sound effects for the native
 * view it creates.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Selritro.Core.Views.Controls;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.CustomRenders
{
    public class ImageButtonWithSoundRenderer : ImageButtonRenderer
    {
        public ImageButtonWithSoundRenderer(Context context) : base(context)
        {
            this.SoundEffectsEnabled = true;
        }
    }
}
