// Part of the phone's stand-in (stubs/Selritro.Host): what Forms.Init does on a phone. Forms asks
// these of the platform; no renderer or device is behind them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Selritro.Host
{
    /// <summary>
    /// Answers Forms' platform questions as a phone would, with no device: main-thread work, timer
    /// ticks and 16 ms animation ticks are posted to the given UiLoop, storage is a folder under
    /// the temp path, and Application.Properties stay in memory.
    /// </summary>
    public sealed class HostPlatformServices : IPlatformServices
    {
        private readonly UiLoop loop;

        public HostPlatformServices(UiLoop loop)
        {
            this.loop = loop;
        }

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whatever the machine's setting, whereas a device reports the user's theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public bool IsInvokeRequired => loop.Thread != null && Thread.CurrentThread != loop.Thread;

        /// <summary>
        /// Uris the app asked the phone to open.
        /// </summary>
        public List<Uri> OpenedUris { get; } = new List<Uri>();

        public void BeginInvokeOnMainThread(Action action)
        {
            loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new HostTicker(loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Header:
                    return 96;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// Every view measures 40 units high and as wide as the constraint (100 when unbounded),
        /// where a device measures the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var width = double.IsInfinity(widthConstraint) ? 100 : widthConstraint;
            return new SizeRequest(new Size(width, 40));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new System.Net.Http.HttpClient().GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(Path.GetTempPath(), "selritro-host", "storage"));
        }

        /// <summary>
        /// Only records the Uri, where a device hands it to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            OpenedUris.Add(uri);
        }

        public void QuitApplication()
        {
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }
    }

    /// <summary>
    /// The application's storage (Forms keeps its image cache there) as a folder of this machine.
    /// </summary>
    public sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }

    /// <summary>
    /// Animations tick every 16 ms on the UI loop.
    /// </summary>
    public sealed class HostTicker : Ticker
    {
        private readonly UiLoop loop;
        private Timer timer;

        public HostTicker(UiLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// A phone screen of 360 x 640 units at 3 pixels a unit.
    /// </summary>
    public sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    public sealed class HostSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Application.Properties kept in memory; completed tasks, since Forms reads them with .Result.
    /// </summary>
    public sealed class HostDeserializer : IDeserializer
    {
        /// <summary>
        /// Lost when the process ends, unlike a device, which writes these properties to a file.
        /// </summary>
        private IDictionary<string, object> properties = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(properties));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            this.properties = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}
