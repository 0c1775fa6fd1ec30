/*
 * Shipping modes, with Unknown as the zero default, then ASM and Correos.
 */
namespace Selritro.Core.Common.CommonEnums
{
    public enum ShippingMode
    {
        Unknown,
        ASM,
        Correos
    }
}
