/*
 * Declares device queries: app version, device id, model, manufacturer, OS version as string or
 * integer, and orientation.
 */
using Selritro.Core.Common;

namespace Selritro.Core.Services
{
    public interface ISystemService
    {
        string GetVersion();
        string GetUniqueDeviceId();
        string GetPhoneModel();
        string GetOSVersion();
        int GetOSVersionInt();
        string GetDeviceManufacturer();
        CommonEnums.DeviceOrientations GetDeviceOrientation();
    }
}
