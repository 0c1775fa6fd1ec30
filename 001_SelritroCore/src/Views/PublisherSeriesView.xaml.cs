/*
 * Xamarin.Forms page for a PublisherSeriesViewModel that shows the series list, asks the view
 * model for more items when the last loaded item scrolls into view, and forwards taps to the view
 * model's selection command.
 */
using Selritro.Core.Models;
using Selritro.Core.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublisherSeriesView : Base.ContentPageBase<PublisherSeriesViewModel>
    {
        public PublisherSeriesView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Called after InitializeComponent, which assigns the XAML-named navBar and series
            // fields.
            SetFullHideableNavBar(navBar, series);
        }

        void Series_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while busy keeps one load from starting while another is still running.
            if (ViewModel.IsBusy || (ViewModel.Series == null))
            {
                return;
            }
            else
            {
                // With 20 items loaded, only the item at index 19 triggers a load.
                if (e.Item == ViewModel.Series[ViewModel.Series.Count - 1])
                {
                    ViewModel.LoadMoreItemCommand.Execute(null);
                }
            }
        }

        void Series_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the tapped row from staying highlighted.
            series.SelectedItem = null;
            ViewModel.SelectedItemCommand.Execute(e.Item);
        }
    }
}
