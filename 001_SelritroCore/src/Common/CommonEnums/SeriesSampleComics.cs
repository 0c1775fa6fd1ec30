/*
 * Sample comic subsets of a series, numbered 0 to 2.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum SeriesSampleComics
    {
        All,
        Missing,
        ComingSoon
    }
}
