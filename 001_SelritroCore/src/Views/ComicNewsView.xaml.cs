/*
 * Builds the comic news page from compiled XAML, then hands its named elements to base-class setup
 * helpers.
 */
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComicNewsView
    {
        public ComicNewsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            // This must run before the calls below, because it assigns contentGrid, navBar and
            // mainScroll.
            InitializeComponent();

            InitializeAd(contentGrid);
            SetFullHideableNavBar(navBar, mainScroll);
        }
    }
}
