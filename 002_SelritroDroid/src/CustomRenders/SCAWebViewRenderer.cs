/*
 * Hosts an Android WebView for SCAWebView. The WebView is created once, with JavaScript enabled, a
 * plain chrome client and an SCAWebViewClient. Each time a new element is attached, a bridge
 * object is exposed to page script as "jsBridge" and the element's Uri is loaded.
 */
using Android.Content;
using Android.Webkit;
using Java.Lang;
using Selritro.Core.Views.Controls;
using Selritro.Droid.CustomRenders;
using Selritro.Droid.Models;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.CustomRenders
{
    public class SCAWebViewRenderer : ViewRenderer<SCAWebView, WebView>
    {
        Context _context;

        public SCAWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SCAWebView> e)
        {
            base.OnElementChanged(e);

            // The bridge registered for the previous element is removed before a new one is added
            // under the same name.
            if (e.OldElement != null)
                Control.RemoveJavascriptInterface("jsBridge");

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    WebView webView = new WebView(_context);
                    webView.SetWebChromeClient(new WebChromeClient());
                    webView.Settings.JavaScriptEnabled = true;
                    var webViewClient = new SCAWebViewClient(this);
                    webView.SetWebViewClient(webViewClient);
                    SetNativeControl(webView);
                }

                // The bridge is added before LoadUrl so that the page being loaded can reach it.
                Control.AddJavascriptInterface(new SCAJavaScriptBridge(this), "jsBridge");
                Control.LoadUrl(Element.Uri);
            }
        }
    }
}
