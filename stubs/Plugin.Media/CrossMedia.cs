// Stand-in for the Xam.Plugin.Media package, which no registry here serves: camera and gallery are a device,
// so the stand-in hands back the picture file its caller queued, and nothing (a cancel) otherwise.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Takes and picks photos.
    /// </summary>
    public interface IMedia
    {
        Task<bool> Initialize();

        /// <summary>
        /// The photo taken, or null when cancelled.
        /// </summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>
        /// The photo picked, or null when cancelled.
        /// </summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    /// <summary>
    /// Entry point to the camera and gallery.
    /// </summary>
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaStandIn();
    }

    /// <summary>
    /// Camera and gallery without a device: each answer is the file queued in <see cref="NextFile"/>.
    /// </summary>
    public class MediaStandIn : IMedia
    {
        private readonly object gate = new object();
        private string nextFile;

        /// <summary>
        /// Path of the picture the next take or pick returns (then it is cleared); null means the user cancels.
        /// </summary>
        public string NextFile
        {
            get
            {
                lock (gate)
                {
                    return nextFile;
                }
            }
            set
            {
                lock (gate)
                {
                    nextFile = value;
                }
            }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(TakeNextFile());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(TakeNextFile());
        }

        private MediaFile TakeNextFile()
        {
            string path;
            lock (gate)
            {
                path = nextFile;
                nextFile = null;
            }

            if (path == null)
            {
                return null;
            }
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The queued picture does not exist.", path);
            }
            return new MediaFile(path);
        }
    }
}
