/*
 * Builds a card for a finished raffle: a fixed-size cover on the left and, to its right, a
 * vertical stack with the comic title and one status row. The controls are created once in the
 * constructor. OnBindingContextChanged fills them from a Raffle each time the binding context
 * changes and picks which status row shows: the winner row with avatar and nickname, or a plain
 * finished label. Two bindable commands connect the cell to its host. Tapping the cover runs
 * ImageTapCommand with the raffle, and tapping the winner row runs NavigateToWinnerProfileCommand
 * with the winner's id.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class FinishedRaffleViewCell : AbsoluteLayout
	{
		private readonly StackLayout raffleInfoLayout;

		private readonly Grid winnerInfo;

		private readonly Image image;

		private readonly Label title;

		private readonly Label finishedText;

		private readonly Label winnerText;

		private readonly Label winnerNickname;

		private readonly Image winnerAvatar;

		public FinishedRaffleViewCell()
		{
			var coverWidth = 60;

			var coverHeight = 91;

			var infoMargin = 16;

			var avatarSize = 20;

			this.image = new Image
			{
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
				Aspect = Aspect.AspectFill,
			};

			// The cover is 60 by 91 units. YProportional turns Y = 0.5 into vertical centring
			// within the cell, while X, width and height stay absolute.
			AbsoluteLayout.SetLayoutBounds(this.image, new Rectangle(0d, 0.5d, coverWidth, coverHeight));
			AbsoluteLayout.SetLayoutFlags(this.image, AbsoluteLayoutFlags.YProportional);

			this.title = new Label
			{
				FontSize = 16,
				TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// Shown only when the bound raffle has no winner; OnBindingContextChanged toggles it
			// against winnerInfo.
			this.finishedText = new Label
			{
				Text = Strings.Strings.RaffleFinished.ToUpper(),
				FontSize = 14,
				TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
				HorizontalTextAlignment = TextAlignment.Start
			};

			AbsoluteLayout.SetLayoutBounds(this.finishedText, new Rectangle(0d, 0d, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			this.winnerText = new Label
			{
				Text = Strings.Strings.RaffleWinner.ToUpper(),
				FontSize = 14,
				TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
				Margin = new Thickness(0, 1, 3, 0),
				LineBreakMode = LineBreakMode.NoWrap
			};

			this.winnerAvatar = new Image
			{
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
				HeightRequest = avatarSize,
				WidthRequest = avatarSize,
				VerticalOptions = LayoutOptions.Start
			};

			this.winnerAvatar.Effects.Add(new CircleEffect());

			this.winnerNickname = new Label
			{
				FontSize = 14,
				TextColor = (Color)Application.Current.Resources["RaffleWinner"],
				Margin = new Thickness(0, 1, 0, 0),
				HorizontalOptions = LayoutOptions.Start,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			// The caption column is sized to its text and the second column matches the 20-unit
			// avatar. The star column gives the nickname the remaining width, so its tail
			// truncation cuts long names.
			this.winnerInfo = new Grid()
			{
				ColumnDefinitions = new ColumnDefinitionCollection()
								{
									new ColumnDefinition { Width = GridLength.Auto },
									new ColumnDefinition { Width = avatarSize },
									new ColumnDefinition { Width = GridLength.Star },
								},
				ColumnSpacing = 5
			};

			this.winnerInfo.Children.Add(this.winnerText, 0, 0);
			this.winnerInfo.Children.Add(this.winnerAvatar, 1, 0);
			this.winnerInfo.Children.Add(this.winnerNickname, 2, 0);

			var tapWinnerInfo = new TapGestureRecognizer();

			// The binding context is read at tap time rather than captured, so a reused cell
			// passes the id of the raffle it currently shows. Nothing runs if the context is not a
			// Raffle or the command is unset.
			tapWinnerInfo.Tapped += (s, e) =>
			{
				var raffle = this.BindingContext as Raffle;

				if (raffle != null)
				{
					this.NavigateToWinnerProfileCommand?.Execute(raffle.Winner.Id);
				}
			};

			this.winnerInfo.GestureRecognizers.Add(tapWinnerInfo);

			this.raffleInfoLayout = new StackLayout()
			{
				Spacing = 20,
				Orientation = StackOrientation.Vertical
			};

			this.raffleInfoLayout.Children.Add(this.title);
			this.raffleInfoLayout.Children.Add(this.finishedText);
			this.raffleInfoLayout.Children.Add(this.winnerInfo);

			// Shifts the info stack past the cover by 60 + 16 = 76 units, so the text starts clear
			// of the image.
			this.raffleInfoLayout.Margin = new Thickness(coverWidth + infoMargin, 0, 0, 0);

			// SizeProportional makes width and height 1 mean the full cell, anchored at the
			// top-left.
			AbsoluteLayout.SetLayoutBounds(this.raffleInfoLayout, new Rectangle(0d, 0d, 1d, 1d));
			AbsoluteLayout.SetLayoutFlags(this.raffleInfoLayout, AbsoluteLayoutFlags.SizeProportional);

			this.BackgroundColor = Color.White;

			this.Margin = new Thickness(10, 5, 10, 5);
			this.Padding = new Thickness(10);
			this.Children.Add(this.image);
			this.Children.Add(this.raffleInfoLayout);
		}

		/// <summary>
		/// This value is copied into the cover's tap recognizer inside OnBindingContextChanged. It
		/// must therefore be set before the binding context changes for the cover tap to use it.
		/// </summary>
		public static readonly BindableProperty ImageTapCommandProperty =
			BindableProperty.Create(
				propertyName: "ImageTapCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(ActiveRaffleViewCell),
				defaultValue: default(ICommand),
				defaultBindingMode: BindingMode.OneWay);

		/// <summary>
		/// Read only when the winner row is tapped, so it may be set before or after binding.
		/// </summary>
		public static readonly BindableProperty NavigateToWinnerProfileCommandProperty =
			BindableProperty.Create(
				propertyName: "NavigateToWinnerProfileCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(ActiveRaffleViewCell),
				defaultValue: default(ICommand),
				defaultBindingMode: BindingMode.OneWay);

		public ICommand ImageTapCommand
		{
			get => (ICommand)this.GetValue(ImageTapCommandProperty);
			set => this.SetValue(ImageTapCommandProperty, value);
		}

		public ICommand NavigateToWinnerProfileCommand
		{
			get => (ICommand)this.GetValue(NavigateToWinnerProfileCommandProperty);
			set => this.SetValue(NavigateToWinnerProfileCommandProperty, value);
		}

		/// <summary>
		/// Refills every view from the raffle and replaces the cover's tap recognizer. A context
		/// that is not a Raffle leaves all views as they were.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var raffle = this.BindingContext as Raffle;

			if (raffle != null)
			{
				// The cover is cleared first so a reused cell does not keep the previous raffle's
				// image while the new source is assigned.
				this.image.Source = null;
				this.image.Source = ImageHelper.ToAbsoluteImage(raffle.Comic.Image, CommonEnums.ImageType.Small);
				this.title.Text = raffle.Comic.Title;

				// A null issue number leaves the bare title; otherwise a title T with issue 12
				// becomes "T #12".
				if (raffle.Comic.IssueNumber != null)
				{
					this.title.Text = $"{this.title.Text} #{raffle.Comic.IssueNumber}";
				}

				if (raffle.Winner != null)
				{
					// The URI is the fixed prefix plus the stored avatar value, and a result that
					// is not a valid absolute URI makes the Uri constructor throw.
					this.winnerAvatar.Source = new UriImageSource
					{
						Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + raffle.Winner.Avatar)
					};

					this.winnerNickname.Text = $"@{raffle.Winner.NickName}";
					// After each binding exactly one of winnerInfo and finishedText is visible.
					this.winnerInfo.IsVisible = true;
					this.finishedText.IsVisible = false;
				}
				else
				{
					this.winnerInfo.IsVisible = false;
					this.finishedText.IsVisible = true;
				}

				// Earlier recognizers are removed before a new one is added on every binding
				// change, so a reused cell keeps only one.
				this.image.GestureRecognizers.Clear();
				// The recognizer holds the current raffle as its parameter and the ImageTapCommand
				// value read at this moment.
				var tapCoverCommmand = new TapGestureRecognizer();
				tapCoverCommmand.Command = this.ImageTapCommand;
				tapCoverCommmand.CommandParameter = raffle;
				this.image.GestureRecognizers.Add(tapCoverCommmand);
			}
		}
	}
}
