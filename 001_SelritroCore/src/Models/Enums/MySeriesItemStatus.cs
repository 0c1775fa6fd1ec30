/*
 * Series completion statuses, numbered 0 (Completed) to 3 (NotComplete).
 */
namespace Selritro.Core.Models.Enums
{
    public enum MySeriesItemStatus
    {
        Completed,
        UpToDate,
        ToComplete,
        NotComplete
    }
}
