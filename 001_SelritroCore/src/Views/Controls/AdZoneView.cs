/*
 * Hosts an ad slot that fills itself with an AdView when ShowAd becomes true and empties when it
 * becomes false. The change callback reads AdType and BottomAnchor at that moment, so both must be
 * set before ShowAd turns true. Changing them later does not rebuild the content. Content is built
 * once and kept while ShowAd stays true.
 */
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AdZoneView : ContentView
    {
        public static readonly BindableProperty ShowAdProperty = BindableProperty.Create(
            "ShowAd ",
            typeof(bool),
            typeof(AdZoneView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnShowAdPropertyChanged);


        public bool ShowAd
        {
            get { return (bool)GetValue(ShowAdProperty); }
            set { SetValue(ShowAdProperty, value); }
        }

        public CommonEnums.AdType AdType { get; set; } = CommonEnums.AdType.SmartBanner;

        public bool BottomAnchor { get; set; } = true;

        public AdZoneView()
        {
            // Reads the colour from the application's resource dictionary, so Application.Current
            // and the AdZoneBg key must exist before construction.
            BackgroundColor = (Color)Application.Current.Resources["AdZoneBg"];
        }

        private static void OnShowAdPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (AdZoneView)bindable;
            if (view.ShowAd)
            {
                // Building is skipped when Content is already set, so the current content is kept.
                if (view.Content == null)
                {
                    // Lifts the zone above the bottom safe area, for example a BottomSafeSpace of
                    // 34 gives a bottom margin of 34. Hiding the ad does not reset this margin.
                    if (view.BottomAnchor && CommonSettings.BottomSafeSpace > 0 )
                    {
                        view.Margin = new Thickness(0, 0, 0, CommonSettings.BottomSafeSpace);
                    }

                    // Each named type gets a fixed height, and a smart banner takes its height
                    // from CommonSettings.AdHeight. Any other AdType value leaves HeightRequest
                    // unchanged.
                    switch(view.AdType)
                    {
                        case CommonEnums.AdType.Banner:
                            view.HeightRequest = 50;
                            break;
                        case CommonEnums.AdType.LargeBanner:
                            view.HeightRequest = 100;
                            break;
                        case CommonEnums.AdType.MediumRectangle:
                            view.HeightRequest = 250;
                            break;
                        case CommonEnums.AdType.SmartBanner:
                            view.HeightRequest = CommonSettings.AdHeight;
                            break;
                    }
                    
                    var adView = new AdView { AdType = view.AdType };

                    view.Content = adView;
                }
            }
            else
            {
                // Hiding drops only the content. Height and margin keep the values set when the ad
                // was shown.
                view.Content = null;
            }
        }
    }
}
