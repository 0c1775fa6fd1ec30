/*
 * Subscription restore outcomes, with None (0) as the default.
 */
namespace Selritro.Core.Models
{
    public enum ESubscriptionRestoredStatus
    {
        None,
        AlreadyPro,
        Restored
    }
}
