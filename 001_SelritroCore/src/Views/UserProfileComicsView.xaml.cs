/*
 * Wires the comic list's events to the view model for incremental loading and selection. When the
 * last loaded comic appears, it requests more items. A tap clears the selection and forwards the
 * item.
 */
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileComicsView
    {
        public UserProfileComicsView(ViewModel.Base.IViewModel vm)
            : base(vm)
        {
            // InitializeComponent must run first, because it creates the comics list that the
            // handlers attach to.
            InitializeComponent();
            comics.ItemAppearing += ComicList_ItemAppearing;
            comics.ItemTapped += ComicList_ItemTapped;
        }

        ~UserProfileComicsView()
        {
            comics.ItemAppearing -= ComicList_ItemAppearing;
            comics.ItemTapped -= ComicList_ItemTapped;
        }

        void ComicList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while busy stops repeated appearances of the last item from starting
            // overlapping loads. A null or empty list has no last item to index.
            if (ViewModel.IsBusy || ViewModel.ComicsList == null || ViewModel.ComicsList.Count == 0)
            {
                return;
            }

            if (e.Item == ViewModel.ComicsList[ViewModel.ComicsList.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void ComicList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same comic be tapped again.
            comics.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
