/*
 * Declares a web view control with a bindable Uri and two bindable commands; it has no drawing or
 * loading code of its own. InvokeAction forwards a string to WebPageResponseCommand.
 */
using System.Windows.Input;

using Selritro.Core.Views;

using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SCAWebView : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(SCAWebView), default(string), BindingMode.TwoWay);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Registered as ICommand, but the property getter casts to Command&lt;string&gt;, so a
        /// bound value must be a Command&lt;string&gt;.
        /// </summary>
        public static BindableProperty WebPageResponseCommandProperty = BindableProperty.Create(nameof(WebPageResponseCommand), typeof(ICommand), typeof(SCAWebView), null, BindingMode.TwoWay);

        public Command<string> WebPageResponseCommand
        {
            get { return (Command<string>)GetValue(WebPageResponseCommandProperty); }
            set { SetValue(WebPageResponseCommandProperty, value); }
        }

        /// <summary>
        /// Declared the same way as WebPageResponseCommand, so it must also hold a
        /// Command&lt;string&gt;.
        /// </summary>
        public static BindableProperty PageLoadCommandProperty = BindableProperty.Create(nameof(PageLoadCommand), typeof(ICommand), typeof(SCAWebView), null, BindingMode.TwoWay);

        public Command<string> PageLoadCommand
        {
            get { return (Command<string>)GetValue(PageLoadCommandProperty); }
            set { SetValue(PageLoadCommandProperty, value); }
        }

        public void InvokeAction(string data)
        {
            // If no command is set, the data is dropped without error.
            WebPageResponseCommand?.Execute(data);
        }
    }
}
