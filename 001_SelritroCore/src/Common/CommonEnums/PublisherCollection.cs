/*
 * Publisher comic groupings, numbered 0 (All) to 4 (NextReleases).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum PublisherCollection
    {
        All,
        NewSeries,
        NewOneShots,
        Ongoing,
        NextReleases
    }
}
