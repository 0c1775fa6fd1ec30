/*
 * Series rating steps from Default (0) through Script, Drawing and Publishing to Review (4).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum SeriesRateStep
    {
        Default,
        Script,
        Drawing,
        Publishing,
        Review
    }
}
