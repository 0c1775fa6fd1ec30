/*
 * Builds the activity detail page from its compiled XAML, then makes room for a device's bottom
 * safe area by growing the third grid row and lifting the add-comment control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel;
using Selritro.Core.Effects;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Selritro.Core.Common;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityDetailView : ContentPageBase<ActivityDetailViewModel>
    {        
        public ActivityDetailView(IViewModel vm) : base(vm)
        {
            // Must come first, because it loads the XAML that sets contentGrid and addComment.
            InitializeComponent();

            if (CommonSettings.BottomSafeSpace > 0)
            {
                // Adds the inset to the row's height, so a 60-unit row with a 34-unit inset
                // becomes 94.
                contentGrid.RowDefinitions[2].Height = new GridLength(contentGrid.RowDefinitions[2].Height.Value + CommonSettings.BottomSafeSpace);
                addComment.Margin = new Thickness(0, 0, 0, CommonSettings.BottomSafeSpace);
            }
        }
    }
}
