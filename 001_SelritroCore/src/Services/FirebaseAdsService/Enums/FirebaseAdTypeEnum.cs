/*
 * Lists ad formats; InterstitialAd is the only value, fixed at 0.
 */
namespace Selritro.Core.Services.FirebaseAdsService.Enums
{
    public enum FirebaseAdTypeEnum
    {
        InterstitialAd = 0
    }
}
