/*
 * Hooks every page that uses ContentPageBase on Android so that, once a new element is attached,
 * the page's OnCreated runs later on the UI thread.
 */
using Android.Content;
using Java.Lang;
using Xamarin.Forms.Platform.Android;
using Selritro.Core.Views.Base;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Essentials;

[assembly: ExportRenderer(typeof(ContentPageBase), typeof(ContentPageBaseRenderer))]
namespace Selritro.Droid.CustomRenders
{
   	public class ContentPageBaseRenderer : PageRenderer
   	{
		public ContentPageBaseRenderer(Context context) : base(context)
        {
        }

		protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);
	
			if (e.OldElement != null || Element == null)
			{
				return;
			}
	
			try
			{
				// Posting to the root view defers OnCreated until the UI work already queued ahead
				// of it has run; exceptions thrown while scheduling are ignored.
				Platform.CurrentActivity.Window.DecorView.RootView?.Post(new Runnable(() =>
				{
					((ContentPageLite)Element).OnCreated();
				}));
			}
			catch
			{
			}
		}
	}
}
