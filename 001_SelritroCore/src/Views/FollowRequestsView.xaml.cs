using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FollowRequestsView : ContentPageBase<FollowRequestsViewModel>
	{
		public FollowRequestsView(ViewModel.Base.IViewModel vm) : base(vm)
		{
			InitializeComponent();

			requests.ItemTapped += Requests_ItemTapped;

			requests.ItemAppearing += Requests_ItemAppearing;
		}

		/// <summary>
		/// The finalizer unhooks both list handlers.
		/// </summary>
		~FollowRequestsView()
		{
			requests.ItemTapped -= Requests_ItemTapped;

			requests.ItemAppearing -= Requests_ItemAppearing;
		}

		void Requests_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			//load more when go to the end
			if (ViewModel.IsBusy || ViewModel.Requests == null || ViewModel.Requests.Count == 0)
			{
				return;
			}

			// Comparing against the last item triggers paging only when the final row scrolls into
			// view; an empty list returns above before any index is taken.
			if (e.Item == ViewModel.Requests[ViewModel.Requests.Count - 1])
			{
				ViewModel.LoadMoreItemCommand.Execute(null);
			}
		}

		void Requests_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection lets the same row be tapped again and removes the highlight.
			requests.SelectedItem = null;
			ViewModel.ItemSelectedCommand.Execute(e.Item);
		}
	}
}
