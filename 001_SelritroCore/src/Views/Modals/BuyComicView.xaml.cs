/*
 * The page hands each tapped row of shopList to the view model's ItemSelectedCommand, clearing the
 * list's selection first.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyComicView : ContentPageBase<BuyComicViewModel>
    {
        public BuyComicView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            this.shopList.ItemTapped += ShopList_ItemTapped;   
        }

        ~BuyComicView()
        {
            this.shopList.ItemTapped -= ShopList_ItemTapped;
        }

        void ShopList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Resetting the selection keeps the tapped row from staying highlighted as selected.
            this.shopList.SelectedItem = null;
            ((Command)this.ViewModel.ItemSelectedCommand).Execute(e.Item);
        }
    }
}
