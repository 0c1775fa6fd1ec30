/*
 * Android side of a Forms effect that sets a native Button's capitalization, text gravity and
 * image-to-text padding from the matching Core ButtonContentEffect. OnAttached finds that Core
 * effect in the element's Effects and keeps it in a field that all three setters read. It applies
 * all three settings and subscribes to PropertyChanged. Later Text changes reapply caps and
 * alignment, ImageSource changes reapply spacing, and OnDetached unsubscribes. Errors in the
 * setters and the handler are written to the console, not thrown.
 */
using AndroidX.Core.Content.Resources;
using System;
using System.ComponentModel;
using Android.Graphics.Drawables;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Android.Util;
using AndroidX.Core.Widget;

[assembly: ResolutionGroupName("IBM")]
[assembly: ExportEffect(typeof(Selritro.Droid.Effects.ButtonContentEffect), "ButtonContentEffect")]
namespace Selritro.Droid.Effects
{
    /// <summary>
    /// Button content effect to adjust content inside a button horizontally and change its spacing
    /// https://forums.xamarin.com/discussion/114622/button-content-alignment
    /// </summary>
    public class ButtonContentEffect : PlatformEffect
    {
        /// <summary>
        /// Set in OnAttached and read by every setter. If no matching Core effect exists it stays
        /// null, and then no handler is subscribed and no setter runs.
        /// </summary>
        Selritro.Core.Effects.ButtonContentEffect effect;

        /// <summary>
        /// Method when entering the effect
        /// </summary>
        protected override void OnAttached()
        {
            // Any exception during attach is swallowed without logging, leaving the button as it
            // was.
            try
            {
                // Controls that are not Buttons are skipped, and no handler is subscribed for
                // them.
                if (!(Control is Android.Widget.Button button))
                    return;

                effect = (Selritro.Core.Effects.ButtonContentEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.ButtonContentEffect);

                if (effect != null)
                {
                    // Drops the font's extra top and bottom padding so the text box hugs the
                    // glyphs.
                    button.SetIncludeFontPadding(false);
                    // This subscription is undone in OnDetached.
                    Element.PropertyChanged += Element_PropertyChanged;

                    SetCaps();
                    SetContentAlignment();
                    SetSpacing();
                }
            }
            catch { }
        }

        /// <summary>
        /// Method when exiting the effect
        /// </summary>
        protected override void OnDetached()
        {
            // Mirrors the attach condition by unsubscribing only when a matching Core effect is
            // still listed. Removing a handler that was never added has no effect in .NET.
            if (Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.ButtonContentEffect) != null)
                Element.PropertyChanged -= Element_PropertyChanged;
        }

        /// <summary>
        /// Method to detect changes on the effect
        /// </summary>
        private void Element_PropertyChanged(System.Object sender, PropertyChangedEventArgs e)
        {
            // All other property changes are ignored. A Text change reapplies caps and alignment,
            // and an ImageSource change reapplies the padding between image and text.
            if (e.PropertyName == Button.ImageSourceProperty.PropertyName || e.PropertyName == Button.TextProperty.PropertyName)
            {
                try
                {
                    if (e.PropertyName == Button.TextProperty.PropertyName)
                    { 
                        SetCaps();
                        SetContentAlignment();
                    }
                    else
                        SetSpacing();
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Method to set the capitalization
        /// </summary>
        private void SetCaps()
        {
            try
            {
                if (Control is Android.Widget.Button button)
                    button.SetAllCaps(this.effect.AllCaps);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Method to set the content alignment
        /// </summary>
        private void SetContentAlignment()
        {
            try
            {
                if (Control is Android.Widget.Button button)
                {
                    // Start maps to left and End to right, both vertically centered. Left and
                    // Right are absolute, so they do not mirror in right-to-left layouts. Fill
                    // maps to Fill, and Center or any other value falls to Center. Each branch
                    // assigns only when the current gravity differs.
                    switch (effect.ContentAlignment)
                    {
                        case LayoutAlignment.Start:
                            if (button.Gravity != (Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Left))
                                button.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Left;
                            break;
                        case LayoutAlignment.End:
                            if (button.Gravity != (Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right))
                                button.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right;
                            break;
                        case LayoutAlignment.Fill:
                            if (button.Gravity != Android.Views.GravityFlags.Fill)
                                button.Gravity = Android.Views.GravityFlags.Fill;
                            break;
                        default:
                            if (button.Gravity != Android.Views.GravityFlags.Center)
                                button.Gravity = Android.Views.GravityFlags.Center;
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
        /// Method to set the spacing
        /// </summary>
        private void SetSpacing()
        {
            try
            {
                if (Control is Android.Widget.Button button)
                {
                    // With no Spacing the existing CompoundDrawablePadding is kept. A value is
                    // converted by CommonFunctions.ToPixels and truncated to int, so 7.8 becomes
                    // 7.
                    if (effect.Spacing.HasValue)
                        button.CompoundDrawablePadding = (int)CommonFunctions.ToPixels(effect.Spacing.Value);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }
    }
}
