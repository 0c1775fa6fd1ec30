// The phone's stand-in as a console program: starts the real App against the web API on this
// machine and prints each page as it is shown. Optionally signs in, as a user would on Login.
//   dotnet run --project stubs/Selritro.Host -- [apiUrl] [--login user password]
using System;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var apiUrl = args.FirstOrDefault(a => a.StartsWith("http")) ?? Environment.GetEnvironmentVariable("SELRITRO_API_URL") ?? SelritroHost.DefaultApiUrl;
            var login = Array.IndexOf(args, "--login");
            var host = new SelritroHost(apiUrl, SelritroHost.DefaultSettingsPath());
            host.Loop.Run(async () =>
            {
                host.StartApp(pageShown: page => Console.WriteLine($"page: {page.GetType().Name} \"{page.Title}\""));
                await host.Loop.WhenAsyncVoidDone(TimeSpan.FromSeconds(30));
                if (login >= 0 && args.Length > login + 2)
                {
                    var startup = DependencyService.Get<StartupViewModel>();
                    startup.NavigateToLoginCommand.Execute(null);
                    await host.Loop.WhenAsyncVoidDone(TimeSpan.FromSeconds(30));
                    var loginVM = DependencyService.Get<LoginViewModel>();
                    loginVM.UserName = args[login + 1];
                    loginVM.Password = args[login + 2];
                    loginVM.SignInWithUsernameCommand.Execute(null);
                    await host.Loop.WhenAsyncVoidDone(TimeSpan.FromSeconds(30));
                }

                await Task.Delay(200);
                foreach (var dialog in host.Dialogs.Shown.Concat(host.Renderer.Alerts))
                {
                    Console.WriteLine($"dialog: {dialog}");
                }

                Console.WriteLine($"showing: {host.CurrentPage?.GetType().Name}");
            });

            foreach (var error in host.Loop.Unhandled)
            {
                Console.Error.WriteLine(error);
            }

            return host.Loop.Unhandled.IsEmpty ? 0 : 1;
        }
    }
}
