/*
 * Rating levels with fixed numbers; a member without a value is one more than the previous, so
 * PegiNoAds is 30 and PegiPorn 99.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum PegiLevel
    {
        Unknown,
        Pegi3=3,
        Pegi7=7,
        Pegi12=12,
        Pegi16=16,
        Pegi18=18,
        PegiCensoredFixed=29,
        PegiNoAds,
        PegiNoAdsViolence,
        PegiNoAdsErotic,
        PegiNoApp=50,
        PegiNoAppCensored=98,
        PegiPorn
    }
}
