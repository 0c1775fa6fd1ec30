/*
 * Series collecting statuses: Collecting (0), Paused (1) and Stopped (2).
 */
namespace Selritro.Core.Models
{
    public enum UserSeriesStatus
    {
        Collecting,
        Paused,
        Stopped
    }
}
