/*
 * Declares a single parameterless Clear call for the image cache.
 */
namespace Selritro.Core.Services
{
    public interface IImageCacheService
    {
        void Clear();
    }
}
