/*
 * Payment update steps: SelectMethod (0), then InsertCard (1).
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum UpdatePaymentStep
    {
        SelectMethod,
        InsertCard
    }
}
