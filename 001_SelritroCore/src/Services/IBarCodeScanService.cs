/*
 * Declares one barcode scan trigger that returns void, so it yields no result.
 */
namespace Selritro.Core.Services
{
    public interface IBarCodeScanService
    {
        void Scan();
    }
}
