/*
 * Declares an awaitable scan plus calls that reset a scan count and restore the service.
 */
using System.Threading.Tasks;

namespace Selritro.Core.Services
{
    public interface IBarCodeScanWithAdsService
    {
        void RestoreService();

        void ResetScanCount();

        Task Scan();
    }
}
