/*
 * Shows a subscription modal whose body is one of two layouts, chosen once by a view model flag,
 * and switches the header to a dark, blue-backed style with a light status bar when the view model
 * reports the success screen. The constructor picks the layout, listens for property changes and
 * applies the success header at once if it is already set. On the first load it either reapplies
 * that header or asks the chosen layout to refresh its prices.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionView : Base.ContentPageBase<SubscriptionViewModel>
    {
        public SubscriptionView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // Nav bar
            SetFullHideableNavBar(navBar, contentScroll, 0, 18);

            // Pro image
            proImage.Margin = new Thickness(0, Math.Max(0, 70 - CommonSettings.NavigationBarHeight), 0, 24);

            // Set content
            if (ViewModel.ShowSubscribeB)
            {
                subscrContent.Content = new SubscribeBView(ViewModel);
            }
            else
            {
                subscrContent.Content = new SubscribeAView(ViewModel);
            }

            // VM
            ViewModel.PropertyChanged += Vm_PropertyChanged;
            
            // Refresh header background color
            if (ViewModel.ShowSuccessScreen)
                SetSuccessHeader();
        }

        ~SubscriptionView()
        {
            ViewModel.PropertyChanged -= Vm_PropertyChanged;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ShowSuccessScreen))
                SetSuccessHeader();
        }

        protected override void OnViewModelLoaded(bool isRefresh)
        {
            // Refresh loads skip this block, so the header and prices are handled only on the
            // first load.
            if (!isRefresh)
            {
                if (ViewModel.ShowSuccessScreen)
                {
                    SetSuccessHeader();
                }
                else
                {
                    // The constructor set the content to one of the two layouts, and this type
                    // check sends RefreshPrices to whichever one it is.
                    if (subscrContent.Content is SubscribeBView)
                        (subscrContent.Content as SubscribeBView).RefreshPrices();
                    else if (subscrContent.Content is SubscribeAView)
                        (subscrContent.Content as SubscribeAView).RefreshPrices();
                }
            }

            base.OnViewModelLoaded(isRefresh);
        }

        private void SetSuccessHeader()
        {
            navBar.ColorMode = ColorMode.Dark;
            navBar.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SelritroBlue"];
            DependencyService.Get<Services.IStatusBarService>().SetColor((Color)Xamarin.Forms.Application.Current.Resources["SuccesfulSubscriptionStatusBarBackground"], StatusBarForegroundMode.Light);
        }
    }
}
