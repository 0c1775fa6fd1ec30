/*
 * Makes an Android EditText select all its text whenever it gains focus. Other control types are
 * skipped, and errors are logged to the console.
 */
using System;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.Effects
{
	public class EntrySelectFocusEffect : PlatformEffect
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
				nativeControl.SetSelectAllOnFocus(true);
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
