/*
 * XAML markup extension that returns the string resource keyed by Text from this assembly's
 * strings resource. It falls back to the key itself when the lookup finds nothing, and to an empty
 * string when Text is null.
 */
using Selritro.Core.Services;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "Selritro.Core.Strings.Strings";

        public TranslateExtension()
        {
            // Only iOS and Android fetch a culture from ILocalizeService; elsewhere ci stays null
            // and GetString uses the current UI culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalizeService>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }

            var translation = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly).GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }

            return translation;
        }
    }
}
