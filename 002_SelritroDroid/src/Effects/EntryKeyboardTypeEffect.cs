using System;
using System.Linq;
using Android.Widget;
using Selritro.Core.Common;
using Xamarin.Forms.Platform.Android;
using XPlatformEffect = Selritro.Core.Effects.EntryKeyboardTypeEffect;

namespace Selritro.Droid.Effects
{
	public class EntryKeyboardTypeEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			var nativeControl = Control as EditText;
			if (nativeControl == null)
			{
				return;
			}

			try
			{
				var effect = (XPlatformEffect)Element.Effects.FirstOrDefault(item => item is XPlatformEffect);
				// Only the UppercaseCharacters option is acted on, and it sets a text input type
				// with the capital-characters flag. Any other value leaves the keyboard as it is.
				if (effect != null && effect.Type == CommonEnums.EntryKeyboardType.UppercaseCharacters)
				{
					nativeControl.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapCharacters;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
			}
		}

		protected override void OnDetached()
		{
		}
	}
}
