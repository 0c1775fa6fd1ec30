/*
 * Root master-detail page whose layout and content come from its paired XAML.
 */
using Xamarin.Forms;


namespace Selritro.Core.Views
{
    public partial class MasterDetailRootPage : MasterDetailPage
    {
        public MasterDetailRootPage()
        {
            // Loads the XAML-defined children; must run before any of them are used.
            InitializeComponent();
        }
    }
}
