/*
 * Presents the languages list for AuthorLanguagesViewModel and hands each tapped item to the view
 * model's selected-item command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;

namespace Selritro.Core.Views
{
    public partial class AuthorLanguagesView : ContentPageBase<AuthorLanguagesViewModel>
    {
        public AuthorLanguagesView(Selritro.Core.ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent ();
            InitializeAd(contentGrid);
            
            languages.ItemTapped += Authors_ItemTapped;
        }

        ~AuthorLanguagesView()
        {
            languages.ItemTapped -= Authors_ItemTapped;
        }
        
        void Authors_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection so the tapped row does not stay highlighted.
            languages.SelectedItem = null;
            // If the view model has no command set, the tap only clears the selection.
            ViewModel.SelectedItemCommand?.Execute(e.Item);
        }
    }
}
