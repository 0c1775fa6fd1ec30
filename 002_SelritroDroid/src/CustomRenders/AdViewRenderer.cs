/*
 * Shows the shared ad control on Android as a Google Mobile Ads banner. CreateNativeControl builds
 * one banner, sizes it from the element's AdType, sets the unit id and wrap-content layout, then
 * starts loading an ad; later calls return the cached view. OnElementChanged builds and attaches
 * it only while no native control exists.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Widget;
using Selritro.Core.Common;
using Selritro.Core.Views.Controls;
using Selritro.Core.Views.Pages;
using Selritro.Droid.CustomRenders;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.CustomRenders
{
	public class AdViewRenderer : ViewRenderer<Core.Views.Controls.AdView, global::Android.Gms.Ads.AdView>
	{
		private global::Android.Gms.Ads.AdView adView;

		public AdViewRenderer(Context context) : base(context) { }

		protected override global::Android.Gms.Ads.AdView CreateNativeControl()
		{
			// Because the view is cached, an AdType change after creation does not resize it.
			if (adView != null)
			{
				return adView;
			}

			adView = new global::Android.Gms.Ads.AdView(Xamarin.Essentials.Platform.CurrentActivity);
			switch (Element.AdType)
			{
				case CommonEnums.AdType.Standard:
					adView.AdSize = AdSize.Banner;
					break;
				case CommonEnums.AdType.Large:
					adView.AdSize = AdSize.LargeBanner;
					break;
				case CommonEnums.AdType.Square:
					adView.AdSize = AdSize.MediumRectangle;
					break;
				case CommonEnums.AdType.FullBanner:
					// The custom size casts the CommonSettings width and height to int, dropping
					// any fraction.
					adView.AdSize = new AdSize((int)CommonSettings.AdWidth, (int)CommonSettings.AdHeight);
					break;
			}

			adView.AdUnitId = CommonSettings.ADS_BANNER_ID_ANDROID;

			var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
			adView.LayoutParameters = layoutParams;

			var requestAd = new AdRequest.Builder().Build();
			adView.LoadAd(requestAd);

			return adView;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Core.Views.Controls.AdView> e)
		{
			base.OnElementChanged(e);
			// The base call runs first so Element is set before CreateNativeControl reads
			// Element.AdType.
			if (Control == null)
			{
				CreateNativeControl();
				SetNativeControl(adView);
			}
		}
	}
}
