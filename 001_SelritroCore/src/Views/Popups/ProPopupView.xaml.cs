/*
 * Configures the popup from its view model once, at construction: two message kinds get a centered
 * pro button and a close button without forced capitals. It then shows either a looping header
 * animation or a static header image.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProPopupView : Base.PopupPageBase<ProPopupViewModel>
    {
        public ProPopupView(IViewModel vm) : base(vm)
        {
            // Must run first, because the checks below touch named controls that the XAML load
            // creates.
            InitializeComponent();

            if (ViewModel.ProMessage == CommonEnums.ProPopupMessage.Default || ViewModel.ProMessage == CommonEnums.ProPopupMessage.AddAllComics)
            {
                proButton.HorizontalOptions = LayoutOptions.Center;

                closeButton.Effects.Add(new ButtonContentEffect { AllCaps = false });
            }

            if (ViewModel.IsAnimation)
            {
                headerImage.IsVisible = false;

                headerAnimation.RepeatCount = int.MaxValue;
                headerAnimation.Animation = ViewModel.HeaderImage;
                headerAnimation.IsVisible = true;

                headerAnimationContent.IsVisible = true;
            }
            else
            {
                // When IsAnimation is false, HeaderImage is cast to ImageSource, so the view model
                // must supply an image source in that case.
                headerImage.Source = (ImageSource)ViewModel.HeaderImage;
            }
        }
    }
}
