// Stand-in for Xamarin.Essentials, whose served netstandard build throws off a phone: app and screen facts of
// a phone-like device (1080 x 1920 pixels at density 3, app version 1.0 build 1).
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Screen size in pixels and pixels per unit.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    /// <summary>
    /// The device screen.
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }

    /// <summary>
    /// The installed app version.
    /// </summary>
    public static class VersionTracking
    {
        public static string CurrentVersion => "1.0";

        public static string CurrentBuild => "1";
    }

    /// <summary>
    /// The app's entry in the system settings.
    /// </summary>
    public static class AppInfo
    {
        private static int settingsShown;

        /// <summary>
        /// How many times the settings page was asked for.
        /// </summary>
        public static int SettingsShownCount => settingsShown;

        public static void ShowSettingsUI()
        {
            Interlocked.Increment(ref settingsShown);
        }
    }

    /// <summary>
    /// A file a picker returned.
    /// </summary>
    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }
}
