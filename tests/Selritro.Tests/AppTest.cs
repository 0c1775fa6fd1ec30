using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Selritro.Core.ViewModel;
using Selritro.Host;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Selritro.Tests
{
    /// <summary>
    /// The web-API stand-in in its own process on this machine, seeded afresh.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        private readonly Process process;

        public ApiServer(string url, int tokenSeconds)
        {
            Url = url;

            // The API's build output sits beside this one: stubs/SelritroApi/bin/<Configuration>/<tfm>.
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "SelritroApi", "bin", output.Parent.Name, output.Name, "SelritroApi.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{dll}\" {Url}") { RedirectStandardOutput = true, UseShellExecute = false };
            start.Environment["SELRITRO_API_TOKEN_SECONDS"] = tokenSeconds.ToString();
            process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on"))
            {
            }

            Assert.NotNull(line);
            Task.Run(() => process.StandardOutput.ReadToEnd());
        }

        public string Url { get; }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    /// <summary>
    /// A test starts the API stand-in and the real App through the host stand-in, then drives the
    /// pages' view models and commands as a user's taps would, on the host's UI loop. As on a
    /// phone, the host and the app's services live as long as the process, so every test shares
    /// one host and one API address; the API is started afresh for each test.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        private static readonly string ApiUrl = FreeLoopbackUrl();
        private static readonly SelritroHost SharedHost = new SelritroHost(ApiUrl, Path.Combine(Path.GetTempPath(), "selritro-tests", Guid.NewGuid() + ".json"));

        protected AppTest(int tokenSeconds = 3600)
        {
            ForgetAppInstances();
            Api = new ApiServer(ApiUrl, tokenSeconds);
            Host = SharedHost;
            Host.Settings.Clear();
            Host.Dialogs.Shown.Clear();
            Host.Toasts.Shown.Clear();
        }

        protected ApiServer Api { get; }

        protected SelritroHost Host { get; }

        /// <summary>
        /// Starts the App and runs the scenario on the UI loop.
        /// </summary>
        protected void Run(Func<Task> scenario)
        {
            Host.Loop.Run(async () =>
            {
                Host.StartApp();
                await Settle();
                await scenario();
            });
            Assert.Empty(Host.Loop.Unhandled);
        }

        /// <summary>
        /// A new App, as when the phone starts the app again; the kept settings stay.
        /// </summary>
        protected async Task Restart()
        {
            Host.StartApp();
            await Settle();
        }

        /// <summary>
        /// Startup → Login, then signs in as a user would.
        /// </summary>
        protected async Task SignIn(string user = "ana", string password = "ana12345")
        {
            await Tap(Get<StartupViewModel>().NavigateToLoginCommand);
            var login = Get<LoginViewModel>();
            login.UserName = user;
            login.Password = password;
            await Tap(login.SignInWithUsernameCommand);
        }

        /// <summary>
        /// The test's own subscription for a user (the API stand-in's test route); the app sees it
        /// from the next sign-in.
        /// </summary>
        protected async Task MakePro(string nickname)
        {
            using (var client = new HttpClient())
            {
                (await client.PostAsync($"{Api.Url}/testing/pro?nickname={nickname}", null)).EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// A JPEG of the given size in a new file, as a phone's gallery holds.
        /// </summary>
        protected static string NewPicture(int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), $"selritro-photo-{Guid.NewGuid()}.jpg");
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.CornflowerBlue);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }

            return path;
        }

        /// <summary>
        /// Every element below one, as a page's renderers walk them.
        /// </summary>
        protected static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var below in Descendants(child))
                {
                    yield return below;
                }
            }
        }

        protected T Get<T>() where T : class
        {
            return DependencyService.Get<T>();
        }

        /// <summary>
        /// Waits until every command and page load that was started has finished.
        /// </summary>
        protected async Task Settle()
        {
            Assert.True(await Host.Loop.WhenAsyncVoidDone(TimeSpan.FromSeconds(30)), "the app did not settle");

            // Updates the app queued with BeginInvokeOnMainThread run before this continues.
            await Task.Yield();
            Assert.True(await Host.Loop.WhenAsyncVoidDone(TimeSpan.FromSeconds(30)), "the app did not settle");
        }

        protected async Task Tap(ICommand command, object parameter = null)
        {
            Assert.True(command.CanExecute(parameter), "the command is disabled");
            command.Execute(parameter);
            await Settle();
        }

        public void Dispose()
        {
            Api.Dispose();
        }

        /// <summary>
        /// As in a new process, the app's view models and services are created anew; the host's
        /// platform services stay.
        /// </summary>
        private static void ForgetAppInstances()
        {
            var implementations = (IDictionary)typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var type in implementations.Keys.Cast<Type>().ToList())
            {
                var data = implementations[type];
                var owner = data?.GetType().GetProperty("GlobalInstance").GetValue(data)?.GetType() ?? (Type)data?.GetType().GetProperty("ImplementorType").GetValue(data);
                if (owner?.Assembly == typeof(Selritro.Core.App).Assembly)
                {
                    implementations.Remove(type);
                }
            }

            // Nor does a new process's ad service hold the listeners of the app's earlier services.
            typeof(HostFirebaseAdService).GetField(nameof(HostFirebaseAdService.AdEvents), BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SharedHost.Ads, null);
        }

        private static string FreeLoopbackUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }
    }
}
