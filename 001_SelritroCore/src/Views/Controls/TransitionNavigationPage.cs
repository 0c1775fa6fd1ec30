/*
 * Navigation page that starts white, or else takes its background from the root page and, when
 * that root implements IStatusBar, resets the status bar to the root's colors.
 */
using Selritro.Core.Services;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class TransitionNavigationPage : NavigationPage
    {
        public TransitionNavigationPage() : base()
        {
            BackgroundColor = Color.White;
            BarTextColor = Color.White;
        }

        public TransitionNavigationPage(Page root) : base(root)
        {
            BackgroundColor = root.BackgroundColor;
            if (root is IStatusBar statusBarPage) DependencyService.Get<IStatusBarService>().Reset(this, statusBarPage.StatusBarBackground, statusBarPage.StatusBarForeground);
        }
    }
}
