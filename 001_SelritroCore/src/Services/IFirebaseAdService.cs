/*
 * Declares per-type ad setup and display, an event for ad notifications, and a loaded check that
 * returns a nullable bool, so it has three states.
 */
using System;
using Selritro.Core.Services.FirebaseAdsService.Enums;
namespace Selritro.Core.Services
{
    public interface IFirebaseAdService
    {
        event EventHandler<FirebaseAdsService.FirebaseAdEventArgs> AdEvents;
        bool? AdIsLoaded(FirebaseAdTypeEnum adType);

        void InitilizeAd(FirebaseAdTypeEnum adType);

        void ShowAd(FirebaseAdTypeEnum adType);
    }
}
