using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidX.Core.Content.Resources;
using Selritro.Core.Common;
using Android.Widget;
using PButton = Selritro.Core.Controls.PButton;
using Xamarin.Forms.Platform.Android;
using XPEffect = Selritro.Core.Effects.ButtonCustomPressEffect;

namespace Selritro.Droid.Effects
{
    public class ButtonCustomPressEffect : PlatformEffect
	{
        protected override void OnAttached()
        {
			string drawableName = null;

            try
            {
				// If there is no control, nothing is done.
				View nativeView = Control;
				if (nativeView == null)
				{
					return;
				}

				XPEffect effect = (XPEffect)Element.Effects.FirstOrDefault(item => item is XPEffect);
				if (effect != null)
				{
					// The effect name is turned into a drawable file name by adding ".xml":
					// "pressed" looks up "pressed.xml".
					drawableName = effect.Name + ".xml";
					// The drawable is looked up through the current activity's Resources, so an
					// Activity must be current when this runs.
					nativeView.Background = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, ResourceManager.GetDrawableId(Application.Context, drawableName), null);
				}
			}
			catch (Android.Content.Res.Resources.NotFoundException)
			{
                //Presumably, the Xamarin.Essentials.Platform.CurrentActivity.Resources doesn't contain the resource in the Selritro.Droid/Resources/drawable folder
				//Since it's only to override the button background, don't show anything to the user on the UI
			}
			catch (Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
		}

		protected override void OnDetached()
		{
		}
	}
}
