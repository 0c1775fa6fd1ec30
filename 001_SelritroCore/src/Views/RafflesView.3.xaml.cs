using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Controls;

namespace Selritro.Core.Views
{
    public partial class RafflesView : ContentPageBase<RafflesViewModel>
    {
        private DataTemplate CreateActiveRaffleTemplate()
        {
            // Each cell gets the raffle item as its BindingContext, so the commands are bound
            // against contentPage's BindingContext instead of the cell's own context.
            return new DataTemplate(() =>
            {
                // This factory runs once per created cell, so the bindings are set on every new
                // cell, not shared.
                var cell = new ActiveRaffleViewCell();
                cell.SetBinding(ActiveRaffleViewCell.ImageTapCommandProperty,
                    new Binding("BindingContext.NavigateToComicInfoCommand", source: contentPage));
                cell.SetBinding(ActiveRaffleViewCell.ButtonCommandProperty,
                    new Binding("BindingContext.ChangeParticipationCommand", source: contentPage));
                return cell;
            });
        }

        private DataTemplate CreateFinishedRaffleTemplate()
        {
            // Uses the same comic-details command as the open-raffle cells, so a cover tap behaves
            // the same in both templates.
            return new DataTemplate(() =>
            {
                var cell = new FinishedRaffleViewCell();
                cell.SetBinding(FinishedRaffleViewCell.ImageTapCommandProperty,
                    new Binding("BindingContext.NavigateToComicInfoCommand", source: contentPage));
                cell.SetBinding(FinishedRaffleViewCell.NavigateToWinnerProfileCommandProperty,
                    new Binding("BindingContext.NavigateToWinnerProfileCommand", source: contentPage));
                return cell;
            });
        }
    }
}
