/*
 * Shop order statuses in declared order, from Created (0) to Finished (4).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum ShopOrderStatus
    {
        Created,
        Authorized,
        Paid,
        Shipped,
        Finished
    }
}
