/*
 * Abstracts picking a media file with given options, returning it asynchronously.
 */
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace Selritro.Core.Services
{
    public interface IPhotoPickerService
    {
        Task<MediaFile> PickAsync(PickMediaOptions options);
    }
}
