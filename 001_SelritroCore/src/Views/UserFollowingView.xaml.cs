/*
 * Displays the list of followed users, loads more entries when the last row scrolls into view, and
 * forwards row taps to the view model. View model property changes drive the list header: a change
 * to PendingRequests shows or hides a pending-requests button, and a change to EmptyInfoToShow
 * shows or hides an empty-state view. Both share one lazily created StackLayout that becomes the
 * list header when needed. The header is cleared again once neither child remains.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.Effects;

namespace Selritro.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserFollowingView : ContentPageBase<UserFollowingViewModel>
	{
		/// <summary>
		/// Shared header container, created by whichever of the two header methods first needs it
		/// and reused afterwards.
		/// </summary>
		StackLayout headerStack;
		Button pendingRequestsButton;
		Controls.ShowEmptyInfoControlView emptyInfo;

		public UserFollowingView(IViewModel vm)
            : base(vm)
		{
			InitializeComponent();
            ViewModel.PropertyChanged += Vm_PropertyChanged;
            myFollowingList.ItemAppearing += UserFollowing_ItemAppearing;
            myFollowingList.ItemTapped += UserFollowing_ItemTapped;
		}

        ~UserFollowingView()
        {
            // Detaches the same three handlers that the constructor attached.
            ViewModel.PropertyChanged -= Vm_PropertyChanged;
            myFollowingList.ItemAppearing -= UserFollowing_ItemAppearing;
            myFollowingList.ItemTapped -= UserFollowing_ItemTapped;
        }

        void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (e.PropertyName == nameof(ViewModel.PendingRequests))
                {
                    ManagePendingRequestsButton();
                }
                else if (e.PropertyName == nameof(ViewModel.EmptyInfoToShow))
                {
                    ManageEmptyInfoControlView();
                }
            }
        }

        void UserFollowing_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while busy keeps a single appearance of the last row from starting a second
            // load before the first finishes.
            if (ViewModel.IsBusy || ViewModel.UserList == null)
                return;

			// Compares references against the final element. With 20 users loaded, only the item
			// at index 19 triggers a load, so any row above it does nothing.
			if (e.Item == ViewModel.UserList[ViewModel.UserList.Count - 1])
			{
                ViewModel.LoadMoreItemCommand.Execute(null);
			}
		}

		void UserFollowing_ItemTapped(object sender, ItemTappedEventArgs e)
		{
            // Clearing the selection lets the same row be tapped again and keeps it from staying
            // highlighted.
            myFollowingList.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item); 
		}

		void ManagePendingRequestsButton()
		{
            // Any count above zero shows the button; zero or less removes it.
            if (ViewModel.PendingRequests > 0)
            {
                if (headerStack == null)
				{
					headerStack = new StackLayout 
					{ 
						Spacing = 0 
					};
				}

				// The header is reassigned here because the else branches set it to null once the
				// stack empties.
				if (myFollowingList.Header == null)
				{
					myFollowingList.Header = headerStack;
				}

				if (pendingRequestsButton == null)
				{
                    pendingRequestsButton = new Button
					{
						HeightRequest = 40,
						Padding = new Thickness(16, 0, 16, 0),
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Start,
						Margin = new Thickness(16, 20, 16, 20),
						BorderWidth = 1,
						CornerRadius = 20,
						BorderColor = (Color)Application.Current.Resources["PendingRequests"],
						BackgroundColor = Color.Transparent,
						TextColor = (Color)Application.Current.Resources["PendingRequests"]
					};

					// Binds to the page's BindingContext, so a tap runs the view model's
					// follow-requests navigation command.
					pendingRequestsButton.SetBinding(Button.CommandProperty, new Binding
					{
						Path = nameof(ViewModel.NavigateToFollowRequestsCommand),
						Source = BindingContext
					});

                    pendingRequestsButton.Effects.Add(new ButtonContentEffect { AllCaps = false });
                }

				// When the button already exists, this keeps its caption in step with a changed
				// pending count.
				if (pendingRequestsButton.Text != ViewModel.PendingRequestsCaption)
				{
                    pendingRequestsButton.Text = ViewModel.PendingRequestsCaption;
				}

				if (headerStack != null && headerStack.Children.IndexOf(pendingRequestsButton) == -1)
				{
					// Inserting at index 0 keeps the button above the empty-state view, whichever
					// one was added first.
					headerStack.Children.Insert(0, pendingRequestsButton);
				}
			}
			else
			{
				if (headerStack != null && headerStack.Children.IndexOf(pendingRequestsButton) != -1)
				{
					headerStack.Children.Remove(pendingRequestsButton);

					// Drops the header once both children are gone, so the list shows no empty
					// header area.
					if (headerStack.Children.Count == 0)
					{
						myFollowingList.Header = null;
					}
				}
			}
		}

        void ManageEmptyInfoControlView()
        {
            // A null value hides the empty-state view; any non-null value shows it.
            if (ViewModel.EmptyInfoToShow != null)
            {
                if (headerStack == null)
                {
                    headerStack = new StackLayout
                    {
                        Spacing = 0
                    };
                }

                if (myFollowingList.Header == null)
                {
                    myFollowingList.Header = headerStack;
                }

                if (emptyInfo == null)
                {
                    emptyInfo = new Controls.ShowEmptyInfoControlView
                    {
                        Margin = new Thickness(16, 60, 16, 0)
                    };

                    emptyInfo.SetBinding(Controls.ShowEmptyInfoControlView.ImageProperty, new Binding
                    {
                        Path = $"{nameof(ViewModel.EmptyInfoToShow)}.{nameof(ViewModel.EmptyInfoToShow.Image)}",
                        Source = BindingContext
                    });

                    emptyInfo.SetBinding(Controls.ShowEmptyInfoControlView.TitleProperty, new Binding
                    {
                        Path = $"{nameof(ViewModel.EmptyInfoToShow)}.{nameof(ViewModel.EmptyInfoToShow.Title)}",
                        Source = BindingContext
                    });

                    emptyInfo.SetBinding(Controls.ShowEmptyInfoControlView.MessageProperty, new Binding
                    {
                        Path = $"{nameof(ViewModel.EmptyInfoToShow)}.{nameof(ViewModel.EmptyInfoToShow.Message)}",
                        Source = BindingContext
                    });
                }

                if (headerStack != null && headerStack.Children.IndexOf(emptyInfo) == -1)
                {
                    // Appending places the empty-state view after the pending-requests button when
                    // both are shown.
                    headerStack.Children.Add(emptyInfo);
                }
            }
            else
            {
                if (headerStack != null && headerStack.Children.IndexOf(emptyInfo) != -1)
                {
                    headerStack.Children.Remove(emptyInfo);

                    // Uses the same rule as the button branch: whichever removal empties the stack
                    // also detaches the header.
                    if (headerStack.Children.Count == 0)
                    {
                        myFollowingList.Header = null;
                    }
                }
            }
        }
    }
}
