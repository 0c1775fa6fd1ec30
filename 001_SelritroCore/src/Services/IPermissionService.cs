/*
 * Declares a platform-neutral permission service: callers name one of four common permissions to
 * check or request its status, and can check and request notification permission.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Selritro.Core.Services
{
    public enum CommonPermission
    {
        Camera = 0,
        ReadPhotos = 1,
        WritePhotos = 2,
        Notification = 3
    }

    public interface IPermissionService
    {
        Task<PermissionStatus> CheckStatusAsync(CommonPermission permission);
        Task<PermissionStatus> RequestAsync(CommonPermission permission);

        Task CheckAndRequestNotifications();
    }
}
