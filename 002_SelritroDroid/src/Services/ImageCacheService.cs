/*
 * Clears Glide's image cache: memory on the calling thread, disk on a new Java thread, since
 * Glide's disk clearing must not run on the main thread.
 */
using Android.App;
using Bumptech.Glide;
using Bumptech.Glide.Util;
using Java.Lang;
using Selritro.Core.Services;

namespace Selritro.Droid.Services
{
    public class ImageCacheService : IImageCacheService
    {
        public void Clear()
        {
            Glide.Get(Application.Context).ClearMemory();
            new Thread(new ClearDiskCacheHelper()).Start();
        }

        private class ClearDiskCacheHelper : Object, IRunnable
        {
            public void Run()
            {
                Glide.Get(Application.Context).ClearDiskCache();
            }
        }
    }
}
