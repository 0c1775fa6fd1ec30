/*
 * A ContentPage subclass whose empty constructor adds nothing beyond the base page.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class CustomPage : ContentPage
    {
        public CustomPage()
        {
        }
    }
}
