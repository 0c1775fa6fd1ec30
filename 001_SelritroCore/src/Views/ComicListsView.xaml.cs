using Selritro.Core;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComicListsView : Views.Base.ContentPageBase<ComicListsViewModel>
    {
        /// <summary>
        /// InitializeComponent must run before the events are hooked, because comicLists is created
        /// from the XAML.
        /// </summary>
        public ComicListsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            comicLists.ItemAppearing += ComicLists_ItemAppearing;
            comicLists.ItemTapped += ComicLists_ItemTapped;
        }

        /// <summary>
        /// Detaches the list handlers when the page is finalized.
        /// </summary>
        ~ComicListsView()
        {
            comicLists.ItemAppearing -= ComicLists_ItemAppearing;
            comicLists.ItemTapped -= ComicLists_ItemTapped;
        }

        void ComicLists_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips paging while a load runs or before the list exists, so loads do not overlap.
            if (ViewModel.IsBusy || ViewModel.List == null)
            {
                return;
            }

            // Requests the next page only when the row appearing is the list's last item.
            if (e.Item == (object)ViewModel.List[ViewModel.List.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void ComicLists_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection so the same row can be tapped again.
            comicLists.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
