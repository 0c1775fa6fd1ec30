/*
 * Shows a user's collection list, loads more items when the last loaded entry appears and passes
 * taps to the view model. Handlers are attached after InitializeComponent builds seriesList and
 * are detached in the finalizer.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileCollectionView : ContentPageBase<UserProfileCollectionViewModel>
    {
        public UserProfileCollectionView(IViewModel vm): base(vm)
        {
            InitializeComponent();

            seriesList.ItemAppearing += SeriesList_ItemAppearing;
            seriesList.ItemTapped += SeriesList_ItemTapped;
        }

        ~UserProfileCollectionView()
        {
            seriesList.ItemAppearing -= SeriesList_ItemAppearing;
            seriesList.ItemTapped -= SeriesList_ItemTapped;
        }

        void SeriesList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ViewModel.IsBusy || ViewModel.UserCollection == null || ViewModel.UserCollection.Count == 0)
            {
                return;
            }

            // Reference equality with the last loaded item triggers paging, and the IsBusy check
            // above stops another load from starting while one is in progress.
            if ((object)e.Item == (object)ViewModel.UserCollection[ViewModel.UserCollection.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void SeriesList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight before the tapped item goes to the
            // command.
            seriesList.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
