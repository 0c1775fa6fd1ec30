/*
 * Replaces the renderer for every NavigationPage with one that sets custom fragment animations on
 * each page transition, choosing between two sets depending on whether the change is a push or a
 * pop.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.Fragment.App;
using Selritro.Droid;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(TransitionNavigationPageRenderer))]
namespace Selritro.Droid.CustomRenders
{
   public class TransitionNavigationPageRenderer : NavigationPageRenderer
   {
        public TransitionNavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void SetupPageTransition(FragmentTransaction transaction, bool isPush)
        {
            if (isPush)
            {
                // The arguments are enter, exit, pop-enter and pop-exit; the pop branch uses this
                // branch's back animations as its enter and exit, and the reverse.
                transaction.SetCustomAnimations(Resource.Animation.enter, Resource.Animation.exit_to_left, Resource.Animation.enter_from_right, Resource.Animation.exit);
            }
            else
            {
                transaction.SetCustomAnimations(Resource.Animation.enter_from_right, Resource.Animation.exit, Resource.Animation.enter, Resource.Animation.exit_to_left);
            }
        }
   }
}
