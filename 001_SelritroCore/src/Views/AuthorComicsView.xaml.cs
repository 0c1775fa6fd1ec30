/*
 * Shows the view model's comics in a flow list on a page with an ad and a hideable nav bar, and
 * loads more comics when the last loaded one appears. Each time the columns resize, every row gets
 * a fixed height computed from the column width.
 */
using System.Linq;

using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorComicsView : ContentPageBase<AuthorComicsViewModel> {

        public AuthorComicsView (ViewModel.Base.IViewModel vm) : base(vm) {
            InitializeComponent ();

            InitializeAd(contentGrid);

            SetFullHideableNavBar(navBar, comics);

            comics.FlowItemAppearing += Comics_ItemAppearing;
            comics.FlowColumnSizeChanged += Comics_FlowColumnSizeChanged;
        }
        ~AuthorComicsView () {
            comics.FlowItemAppearing -= Comics_ItemAppearing;
            comics.FlowColumnSizeChanged -= Comics_FlowColumnSizeChanged;
        }

        void Comics_FlowColumnSizeChanged (object sender, DLToolkit.Forms.Controls.ColumnsChangedEventArgs e) {
            e.FixedHeight = (int)Controls.GenericCollectionItemView.CalculateHeight(e.ColumnWidth, false, false, false);
        }

        void Comics_ItemAppearing (object sender, ItemVisibilityEventArgs e) {
            // Skipping while busy stops repeated appearances of the last item from queuing extra
            // loads, and the empty check keeps Count - 1 below a valid index.
            if (ViewModel.IsBusy || ViewModel.Comics == null || !ViewModel.Comics.Any()) {
                return;
            }

            if(e.Item == ViewModel.Comics[ViewModel.Comics.Count - 1]) {
                ViewModel.LoadMoreItemsCommand.Execute(null);
            }
        }
    }
}
