/*
 * Supplies a rounded-rectangle outline for an Android view. The radius is either fixed or derived
 * from a Forms element's size, and in both cases it is scaled by CommonSettings.DpiToPixelFactor.
 */
using System;
using Android.Graphics;
using Android.Views;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Xamarin.Forms;

namespace Selritro.Droid.Effects
{
    public class RoundedOutlineProvider : ViewOutlineProvider
    {
        readonly Element _element;
        float _radius;

        public RoundedOutlineProvider(float radius)
        {
            _radius = radius;
        }

        public RoundedOutlineProvider(Element element)
        {
            _element = element;
        }

        public override void GetOutline(Android.Views.View view, Outline outline)
        {
            if (_element != null)
            {
                var width = (double)_element.GetValue(VisualElement.WidthProperty);
                // The smaller side is halved to get a pill shape: width 120 and height 40 give
                // radius 20 before scaling. It is recomputed on every call, so it follows size
                // changes.
                var heigth = Convert.ToSingle(Math.Min((double)_element.GetValue(VisualElement.HeightProperty), width));
                _radius = heigth / 2f;
            }

            outline?.SetRoundRect(0, 0, view.Width, view.Height, _radius * CommonSettings.DpiToPixelFactor);
        }
    }
}
