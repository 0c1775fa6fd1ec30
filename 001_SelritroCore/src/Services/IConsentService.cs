/*
 * Declares two parameterless consent calls, one for permissions and one for tracking.
 */
namespace Selritro.Core.Services
{
    public interface IConsentService
    {
        void AskUserForPermissions();

        void RequestTracking();
    }
}
