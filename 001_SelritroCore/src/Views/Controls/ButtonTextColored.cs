/*
 * Plain Button subclass; its constructor adds no behaviour.
 */
namespace Selritro.Core.Views.Controls
{
    public class ButtonTextColored: Xamarin.Forms.Button
    {
        public ButtonTextColored()
        {
            
        }
    }
}
