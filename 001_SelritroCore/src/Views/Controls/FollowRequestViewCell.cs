/*
 * Renders one pending follow-request row: a round avatar, the public name over the @nickname, and
 * reject and accept buttons. Pressing either button runs the matching bindable command with the
 * bound UserData, records that user as answered in a static table, and hides both buttons.
 * OnBindingContextChanged refills the labels and avatar and checks that table. A recycled cell
 * therefore shows the buttons only for requests that have not been answered.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class FollowRequestViewCell : ViewCell
	{
		private readonly Image avatar;

		private readonly Label publicName;

		private readonly Label nickname;

		private readonly ImageButton accept;

		private readonly ImageButton reject;

		private readonly Grid container;

		public FollowRequestViewCell()
		{
			var avatarSize = 40;

			this.avatar = new Image()
			{
				WidthRequest = avatarSize,
				HeightRequest = avatarSize,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};

			this.avatar.Effects.Add(new CircleEffect());
			Grid.SetColumn(this.avatar, 0);

			// Name and nickname share column 1; top margins of 16 and 35 place one above the other
			// without grid rows.
			this.publicName = new Label()
			{
				FontSize = 14,
				TextColor = (Color)Application.Current.Resources["Title"],
				Margin = new Thickness(0, 16, 10, 0),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			Grid.SetColumn(this.publicName, 1);

			this.nickname = new Label()
			{
				FontSize = 14,
				TextColor = (Color)Application.Current.Resources["Subtitle"],
				Margin = new Thickness(0, 35, 10, 0),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			Grid.SetColumn(this.nickname, 1);

			this.reject = new ImageButton()
			{
				HeightRequest = 24,
				WidthRequest = 14,
				CornerRadius = 12,
				BorderWidth = 1,
				BorderColor = (Color)Application.Current.Resources["FollowOff"],
				Padding = new Thickness(5),
				Margin = new Thickness(0, 0, 10, 0),
				VerticalOptions = LayoutOptions.Center,
				Source = "close_s_dark.png",
				Command = new Command(() =>
				{
					// The command gets null if the context is not UserData. MarkAnswered then
					// records nothing, but both buttons are still hidden.
					this.RejectCommand?.Execute(this.BindingContext as UserData);
					MarkAnswered(this.BindingContext as UserData);
					this.accept.IsVisible = false;
					this.reject.IsVisible = false;
				})
			};

			Grid.SetColumn(this.reject, 2);

			this.accept = new ImageButton()
			{
				HeightRequest = 24,
				WidthRequest = 14,
				CornerRadius = 12,
				BorderWidth = 1,
				BorderColor = (Color)Application.Current.Resources["FollowOn"],
				Padding = new Thickness(5),
				VerticalOptions = LayoutOptions.Center,
				Source = "follow_on_hl.png",
				Command = new Command(() =>
				{
					this.AcceptCommand?.Execute(this.BindingContext as UserData);
					MarkAnswered(this.BindingContext as UserData);
					this.accept.IsVisible = false;
					this.reject.IsVisible = false;
				})
			};

			Grid.SetColumn(this.accept, 3);

			// Column 0 is 50 units for the 40-unit avatar plus a gap, column 1 takes the rest,
			// column 2 is 34 for reject (24 plus its 10-unit right margin), and column 3 is 24 for
			// accept.
			this.container = new Grid()
			{
				ColumnDefinitions = new ColumnDefinitionCollection()
				{
					new ColumnDefinition { Width = 50 },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 34 },
					new ColumnDefinition { Width = 24 }
				},
				Padding = new Thickness(16, 0)
			};

			this.container.Children.Add(this.avatar);
			this.container.Children.Add(this.publicName);
			this.container.Children.Add(this.nickname);
			this.container.Children.Add(this.reject);
			this.container.Children.Add(this.accept);

			this.View = this.container;
		}

		// Kept per request rather than per row, as a recycled row may show an answered request
		// again later.
		private static readonly ConditionalWeakTable<UserData, object> answeredRequests = new ConditionalWeakTable<UserData, object>();

		/// <summary>
		/// Adds the user as a key when absent; a second call for the same user leaves one entry.
		/// Only the key's presence is read. Keys match by object identity, so a new UserData
		/// instance for the same person counts as unanswered. An entry goes away once its instance
		/// is collected.
		/// </summary>
		private static void MarkAnswered(UserData user)
		{
			if (user != null)
			{
				answeredRequests.GetValue(user, request => request);
			}
		}

		/// <summary>
		/// Both commands are read at press time, so they may be bound before or after the binding
		/// context.
		/// </summary>
		public static readonly BindableProperty AcceptCommandProperty =
			BindableProperty.Create(
				propertyName: "AcceptCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(FollowRequestViewCell),
				defaultValue: default(ICommand),
				defaultBindingMode: BindingMode.OneWay);

		public static readonly BindableProperty RejectCommandProperty =
			BindableProperty.Create(
				propertyName: "RejectCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(FollowRequestViewCell),
				defaultValue: default(ICommand),
				defaultBindingMode: BindingMode.OneWay);

		public ICommand AcceptCommand
		{
			get => (ICommand)this.GetValue(AcceptCommandProperty);
			set => this.SetValue(AcceptCommandProperty, value);
		}

		public ICommand RejectCommand
		{
			get => (ICommand)this.GetValue(RejectCommandProperty);
			set => this.SetValue(RejectCommandProperty, value);
		}

		/// <summary>
		/// Runs on first bind and whenever a recycled cell gets a new request; a context that is
		/// not UserData leaves the row unchanged.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var userData = this.BindingContext as UserData;

			if (userData != null)
			{
				this.publicName.Text = userData.PublicName;
				this.nickname.Text = $"@{userData.NickName}";
				// A binding change shows these buttons again unless this request was answered,
				// so a recycled row can answer its own request.
				var answered = answeredRequests.TryGetValue(userData, out _);
				this.accept.IsVisible = !answered;
				this.reject.IsVisible = !answered;

				// The source is cleared before the new one is assigned. The new URI is the fixed
				// prefix plus the stored avatar value, and an invalid result makes the Uri
				// constructor throw.
				this.avatar.Source = null;

				this.avatar.Source = new UriImageSource
				{
					Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + userData.Avatar)
				};
			}
		}
	}
}
