/*
 * Shows a cover image on a full-screen page and tells its CoverFullScreenViewModel when the image
 * stops loading.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoverFullScreenView : ContentPageBase<CoverFullScreenViewModel>
    {
        public CoverFullScreenView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        private void Image_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of IsLoading that leaves it false calls FinishedLoading, so every
            // other property change on the image is ignored.
            if (e.PropertyName == Image.IsLoadingProperty.PropertyName && !image.IsLoading)
            {
                ViewModel.FinishedLoading();
            }
        }
    }
}
