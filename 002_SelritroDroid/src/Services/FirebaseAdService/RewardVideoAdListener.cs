/*
 * Loads and shows a rewarded video ad in the current activity, reporting its lifecycle through one
 * event handler given at construction. The constructor gets the ad instance, registers itself as
 * the ad's listener and requests the first ad, so a Loaded event can fire before Show is ever
 * called. Closing an ad raises Closed and requests the next one. Leaving the app is reported as
 * Clicked. The reward, completion, start and load-failure callbacks do nothing.
 */
using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Selritro.Core.Common;
using Selritro.Core.Services.FirebaseAdsService;
using Selritro.Core.Services.FirebaseAdsService.Enums;
using Xamarin.Essentials;

namespace Selritro.Droid.Services.FirebaseAdService
{
    public class RewardVideoAdListener: AdListener, IRewardedVideoAdListener
    {
        private IRewardedVideoAd ad;
        /// <summary>
        /// Private, so the only subscriber is the handler passed to the constructor.
        /// </summary>
        private event EventHandler<FirebaseAdEventArgs> adEvents;

        public RewardVideoAdListener(EventHandler<FirebaseAdEventArgs> adEvents)
        {
            this.adEvents = adEvents;

            ad = MobileAds.GetRewardedVideoAdInstance(Platform.CurrentActivity);
            ad.RewardedVideoAdListener = this;
            LoadRewardedVideoAd();
        }

        public void Show()
        {
            ad.Show();
        }

        /// <summary>
        /// Returns null rather than throwing when there is no ad instance.
        /// </summary>
        public bool? IsLoaded() => ad?.IsLoaded;

        #region Callbacks

        public void OnRewarded(IRewardItem reward)
        {
        }

        public void OnRewardedVideoCompleted()
        {
        }

        public void OnRewardedVideoAdClosed()
        {
            adEvents?.Invoke(this, new FirebaseAdEventArgs
            {
                AdType = FirebaseAdTypeEnum.RewardedVideo,
                EvenType = FirebaseEventTypeEnum.Closed
            });

            // Requesting a new ad right after closing keeps one ready for the next Show.
            LoadRewardedVideoAd();
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            adEvents?.Invoke(this, new FirebaseAdEventArgs
            {
                AdType = FirebaseAdTypeEnum.RewardedVideo,
                EvenType = FirebaseEventTypeEnum.Clicked
            });
        }

        public void OnRewardedVideoAdLoaded()
        {
            adEvents?.Invoke(this, new FirebaseAdEventArgs
            {
                AdType = FirebaseAdTypeEnum.RewardedVideo,
                EvenType = FirebaseEventTypeEnum.Loaded
            });
        }

        public void OnRewardedVideoAdOpened()
        {
            adEvents?.Invoke(this, new FirebaseAdEventArgs
            {
                AdType = FirebaseAdTypeEnum.RewardedVideo,
                EvenType = FirebaseEventTypeEnum.Opened
            });
        }

        public void OnRewardedVideoStarted()
        {
        }

        #endregion

        private void LoadRewardedVideoAd()
        {
            var adRequestBuilder = new AdRequest.Builder();
            // A plain request with no extra options, for the Android rewarded-video unit id taken
            // from the shared settings.
            ad.LoadAd(CommonSettings.ADS_REWARDEDVIDEO_ID_ANDROID, adRequestBuilder.Build());
        }
    }
}
