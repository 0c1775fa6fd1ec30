// Stand-in for the Xam.Plugin.Media package, which no registry here serves: the option and file types.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// How a taken or picked photo is sized.
    /// </summary>
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    /// <summary>
    /// Camera to open first.
    /// </summary>
    public enum CameraDevice
    {
        Rear,
        Front
    }

    /// <summary>
    /// Options for choosing a photo from the gallery.
    /// </summary>
    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>
        /// Longest side in pixels when <see cref="PhotoSize"/> is MaxWidthHeight.
        /// </summary>
        public int? MaxWidthHeight { get; set; }

        /// <summary>
        /// JPEG quality, 0 to 100.
        /// </summary>
        public int CompressionQuality { get; set; } = 100;
    }

    /// <summary>
    /// Options for taking a photo and storing it under Directory/Name.
    /// </summary>
    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }

        public CameraDevice DefaultCamera { get; set; } = CameraDevice.Rear;
    }

    /// <summary>
    /// A photo file on disk. Disposing it only ends its use; the file stays.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private bool disposed;

        public MediaFile(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }
            return File.OpenRead(Path);
        }

        /// <summary>
        /// The stream with the photo turned upright. Files given to the stand-in are taken as already upright.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return GetStream();
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
