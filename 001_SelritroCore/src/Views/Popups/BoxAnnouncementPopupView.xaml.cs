/*
 * Code-behind for a compiled XAML popup page, typed to BoxAnnouncementPopupViewModel through the
 * generic popup base.
 */
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;

using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxAnnouncementPopupView : PopupPageBase<BoxAnnouncementPopupViewModel>
    {
        /// <summary>
        /// The base constructor receives the view model before InitializeComponent builds the
        /// XAML-defined controls.
        /// </summary>
        public BoxAnnouncementPopupView(IViewModel vm) : base(vm) => InitializeComponent();
    }
}
