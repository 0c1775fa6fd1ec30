/*
 * Builds the author detail page around a view model passed to the base page class. The constructor
 * sets up an ad in the content grid and a navigation bar that hides with scrolling. It then gives
 * the main list a selector that renders each section as a horizontal list view.
 */
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.DataTemplateSelectors;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorDetailView : ContentPageBase<AuthorDetailViewModel>
    {
        public AuthorDetailView(IViewModel vm) : base(vm)
        {
            // This must run first, because the calls below use the elements declared in XAML.
            InitializeComponent();
            InitializeAd(contentGrid);
            SetFullHideableNavBar(navBar, mainScroll, 0, 6);
            // The selector chooses a template for each item that the main list is bound to.
            BindableLayout.SetItemTemplateSelector(mainList, InitializeComicTemplates());
        }
        
        private AuthorDetailTemplateSelector InitializeComicTemplates()
        {
            // Each template is a factory lambda, so every section gets its own control, and each
            // control reads the view model's commands when it is built. New releases and
            // publishers hide "see more"; publisher taps use a separate command.
            return new AuthorDetailTemplateSelector
            {
                DefaultTemplate = new DataTemplate(() => new HorizontalComicListView
                {
                    SeeMoreCommand = ViewModel.SeeMoreCommand,
                    ItemTapCommand = ViewModel.SelectedItemCommand
                }),
                NewReleasesTemplate = new DataTemplate(() => new HorizontalComicHighlightListView
                {
                    ShowSeeMore = false,
                    ItemTapCommand = ViewModel.SelectedItemCommand
                }),
                PublishersTemplate = new DataTemplate(() => new HorizontalTagListView
                {
                    ShowSeeMore = false,
                    ItemTapCommand = ViewModel.SelectedPublisherCommand
                }),
                AllReleasesTemplate = new DataTemplate(() => new HorizontalComicListView(88)
                {
                    SeeMoreCommand = ViewModel.SeeMoreCommand,
                    ItemTapCommand = ViewModel.SelectedItemCommand
                }),
                DedicationsTemplate = new DataTemplate(() => new HorizontalDedicationListView
                {
                    SeeMoreCommand = ViewModel.SeeMoreCommand,
                    ItemTapCommand = ViewModel.SelectedItemCommand
                })
            };
        }
    }
}
