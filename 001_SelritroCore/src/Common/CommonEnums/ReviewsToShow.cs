/*
 * What a set of reviews belongs to: comic, edition or series.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum ReviewsToShow
    {
        Comic,
        Edition,
        Serie
    }
}
