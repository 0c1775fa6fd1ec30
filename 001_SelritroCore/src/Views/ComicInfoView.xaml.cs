/*
 * Builds the comic info page: passes the view model to the base view, then loads its XAML.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Views
{
    public partial class ComicInfoView
    {
        public ComicInfoView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which assigns the named navBar and contentScroll
            // elements.
            SetHideableShadowNavBar(navBar, contentScroll);
        }
    }
}
