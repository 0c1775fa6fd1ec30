/*
 * Names ad lifecycle events, numbered implicitly 0 to 3 in declared order.
 */
namespace Selritro.Core.Services.FirebaseAdsService.Enums
{
    public enum FirebaseEventTypeEnum
    {
        AdLoaded,
        AdOpened,
        AdClosed,
        WillLeftApp
    }
}
