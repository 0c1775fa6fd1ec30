/*
 * Lets markup place images on the left and right side of a view through attached properties, and
 * turns the matching platform effect on and off. Setting AllowImages to true adds a private
 * EntryWithImageEffect to the view's Effects, and setting it to false removes the first such
 * effect. The other attached properties are only stored on the view, with no change handlers. Some
 * defaults depend on the platform: on Android padding is zero and image-to-text spacing is 14,
 * while elsewhere padding is 8 horizontally and spacing is 4.
 */
using System.Linq;
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public static class SideImageEffect
    {
        /// <summary>
        /// This is the only property with a change handler, so it acts as the switch that attaches
        /// or detaches the effect; its default of false means no effect until it is set to true.
        /// </summary>
        public static readonly BindableProperty AllowImagesProperty =
            BindableProperty.CreateAttached("AllowImages", typeof(bool), typeof(SideImageEffect),
                false, propertyChanged: OnAllowImagesChanged);

        /// <summary>
        /// Stored as an int with default -1, unlike RoundCornersEffect, whose float radius defaults
        /// to 10.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(
            "CornerRadius", typeof(int), typeof(SideImageEffect), -1);

        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached(
            "BackgroundColor", typeof(Color), typeof(SideImageEffect), Color.Default);

        /// <summary>
        /// The default is computed once, when the class is first initialised, from
        /// Device.RuntimePlatform. Android gets Thickness(0), and other platforms get Thickness(8,
        /// 0), which is 8 on left and right and 0 on top and bottom.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.CreateAttached(
            "Padding", typeof(Thickness), typeof(SideImageEffect), Device.RuntimePlatform == "Android" ? new Thickness(0) : new Thickness(8, 0));

        public static readonly BindableProperty LeftImageProperty = BindableProperty.CreateAttached(
            "LeftImage", typeof(string), typeof(SideImageEffect), null);

        /// <summary>
        /// Sizes are ints; the left size defaults to 22 and the right to 24, so the two sides
        /// differ unless both are set.
        /// </summary>
        public static readonly BindableProperty LeftImageSizeProperty = BindableProperty.CreateAttached(
            "LeftImageSize", typeof(int), typeof(SideImageEffect), 22);

        /// <summary>
        /// Like Padding, this platform default is fixed when the class is initialised: 14 on
        /// Android and 4 elsewhere.
        /// </summary>
        public static readonly BindableProperty LeftImageTextSpacingProperty = BindableProperty.CreateAttached(
            "LeftImageTextSpacing", typeof(int), typeof(SideImageEffect), Device.RuntimePlatform == "Android" ? 14 : 4);

        public static readonly BindableProperty RightImageProperty = BindableProperty.CreateAttached(
            "RightImage", typeof(string), typeof(SideImageEffect), null);

        public static readonly BindableProperty RightImageSizeProperty = BindableProperty.CreateAttached(
            "RightImageSize", typeof(int), typeof(SideImageEffect), 24);

        public static readonly BindableProperty RightImageTextSpacingProperty = BindableProperty.CreateAttached(
            "RightImageTextSpacing", typeof(int), typeof(SideImageEffect), Device.RuntimePlatform == "Android" ? 14 : 4);

        /// <summary>
        /// The Get/Set pairs below follow the attached-property naming pattern that lets XAML write
        /// SideImageEffect.Name on an element; each one casts the stored object back to the
        /// declared type.
        /// </summary>
        public static bool GetAllowImages(BindableObject view)
        {
            return (bool)view.GetValue(AllowImagesProperty);
        }

        public static void SetAllowImages(BindableObject view, bool value)
        {
            view.SetValue(AllowImagesProperty, value);
        }

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        public static Color GetBackgroundColor(BindableObject view)
        {
            return (Color)view.GetValue(BackgroundColorProperty);
        }

        public static void SetBackgroundColor(BindableObject view, Color value)
        {
            view.SetValue(BackgroundColorProperty, value);
        }

        public static Thickness GetPadding(BindableObject view)
        {
            return (Thickness)view.GetValue(PaddingProperty);
        }

        public static void SetPadding(BindableObject view, Thickness value)
        {
            view.SetValue(PaddingProperty, value);
        }

        public static string GetLeftImage(BindableObject view)
        {
            return (string)view.GetValue(LeftImageProperty);
        }

        public static void SetLeftImage(BindableObject view, string value)
        {
            view.SetValue(LeftImageProperty, value);
        }

        public static int GetLeftImageSize(BindableObject view)
        {
            return (int)view.GetValue(LeftImageSizeProperty);
        }

        public static void SetLeftImageSize(BindableObject view, int value)
        {
            view.SetValue(LeftImageSizeProperty, value);
        }

        public static int GetLeftImageTextSpacing(BindableObject view)
        {
            return (int)view.GetValue(LeftImageTextSpacingProperty);
        }

        public static void SetLeftImageTextSpacing(BindableObject view, int value)
        {
            view.SetValue(LeftImageTextSpacingProperty, value);
        }

        public static string GetRightImage(BindableObject view)
        {
            return (string)view.GetValue(RightImageProperty);
        }

        public static void SetRightImage(BindableObject view, string value)
        {
            view.SetValue(RightImageProperty, value);
        }

        public static int GetRightImageSize(BindableObject view)
        {
            return (int)view.GetValue(RightImageSizeProperty);
        }

        public static void SetRightImageSize(BindableObject view, int value)
        {
            view.SetValue(RightImageSizeProperty, value);
        }

        public static int GetRightImageTextSpacing(BindableObject view)
        {
            return (int)view.GetValue(RightImageTextSpacingProperty);
        }

        public static void SetRightImageTextSpacing(BindableObject view, int value)
        {
            view.SetValue(RightImageTextSpacingProperty, value);
        }

        /// <summary>
        /// Called after AllowImages changes; a bindable that is not a View is ignored by the
        /// pattern match.
        /// </summary>
        private static void OnAllowImagesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
            {
                return;
            }

            if ((bool)newValue)
            {
                // A fresh effect instance is added on every call with true, and the removal branch
                // below takes out only the first match.
                view.Effects.Add(new EntryWithImageEffect());
            }
            else
            {
                // Matches by type, so other effects on the view are left untouched.
                var effect = view.Effects.FirstOrDefault(e => e is EntryWithImageEffect);
                // When no such effect is attached, for example when false is set on a view that
                // never had images enabled, nothing happens.
                if (effect != null)
                {
                    view.Effects.Remove(effect);
                }
            }
        }

        /// <summary>
        /// Private, so only this class can create it; the type check above therefore matches only
        /// effects added by AllowImages.
        /// </summary>
        private class EntryWithImageEffect : RoutingEffect
        {
            public EntryWithImageEffect() : base(EffectIds.EntryWithImageEffect)
            {
            }
        }
    }
}
