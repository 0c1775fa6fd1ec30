/*
 * Series comic subsets, from All (0) to Unread (4).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum SeriesComics
    {
        All,
        Owned,
        Missing,
        Read,
        Unread
    }
}
