using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityView : ContentPageBase<ViewModel.ActivityViewModel>
	{
        public ActivityView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Must follow InitializeComponent, since navBar and activities are created there.
            SetFullHideableNavBar(navBar, activities);
            activities.ItemAppearing += Activities_ItemAppearing;
            activities.ItemTapped += Activities_ItemTapped;
        }

        ~ActivityView()
        {
            activities.ItemAppearing -= Activities_ItemAppearing;
            activities.ItemTapped -= Activities_ItemTapped;
        }

        void Activities_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Fires the load command only when the row bound to the last item in Activities
            // appears; items are compared by reference. An empty Activities is skipped.
            var count = ViewModel.Activities.Count;
            if (count > 0 && e.Item == ViewModel.Activities[count - 1])
            {
                ViewModel.LoadMoreActivitiesCommand.Execute(null);
            }
        }

        void Activities_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection first lets the same entry be tapped again to reopen it.
            activities.SelectedItem = null;
            ViewModel.SelectedItemCommand.Execute(e.Item);
        }
    }
}
