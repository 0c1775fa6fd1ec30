/*
 * Shows a full-size overlay menu whose buttons are built lazily from Items. Setting ShowMenu to
 * true builds the buttons on first show, or after Items was replaced; otherwise it only resyncs
 * each button's visibility, then shows the overlay. Setting it to false hides the overlay. On iOS
 * both transitions are posted to the main thread with a 100 ms fade. A button reports its option's
 * Name through SelectedOptionCommand, and a tap on the backdrop reports an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class FloatingMenuView : ContentView
	{
		private List<MenuOption> items;

		public FloatingMenuView()
		{
			this.items = new List<MenuOption>();

			this.BackgroundColor = (Color)Application.Current.Resources["DialogMenuBackground"];
			this.IsVisible = false;

			// The empty string tells a backdrop tap apart from an option, as long as no option has
			// an empty Name.
			this.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					this.SelectedOptionCommand?.Execute(string.Empty);
				})
			});;
		}

		/// <summary>
		/// TwoWay, and every change runs OnShowMenuPropertyChanged, which shows or hides by the new
		/// value.
		/// </summary>
		public static readonly BindableProperty ShowMenuProperty =
			BindableProperty.Create(
				propertyName: "ShowMenu",
				returnType: typeof(bool),
				declaringType: typeof(FloatingMenuView),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: OnShowMenuPropertyChanged);

		public static readonly BindableProperty SelectedOptionCommandProperty =
			BindableProperty.Create(
				propertyName: "SelectedOptionCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(FloatingMenuView),
				defaultValue: default(ICommand),
				defaultBindingMode: BindingMode.OneWay);

		public bool ShowMenu
		{
			get => (bool)this.GetValue(ShowMenuProperty);
			set => this.SetValue(ShowMenuProperty, value);
		}

		public ICommand SelectedOptionCommand
		{
			get => (ICommand)this.GetValue(SelectedOptionCommandProperty);
			set => this.SetValue(SelectedOptionCommandProperty, value);
		}

		/// <summary>
		/// Replacing the list clears the existing buttons so the next Show rebuilds them. The cast
		/// expects Content to be the StackLayout made by AddOptions.
		/// </summary>
		public List<MenuOption> Items
		{
			get { return this.items; }
			set
			{
				this.items = value;

				if (this.Content != null && ((StackLayout)this.Content).Children.Count > 0)
				{
					((StackLayout)this.Content).Children.Clear();
				}
			}
		}

		private static void OnShowMenuPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (FloatingMenuView)bindable;

			if (menu.ShowMenu)
			{
				menu.Show();
			}
			else
			{
				menu.Hide();
			}
		}

		private void Show()
		{
			// On iOS the overlay starts transparent and fades in over 100 ms; the fade is not
			// awaited.
			if (Device.RuntimePlatform == Device.iOS)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					this.PopulateMenu();
					this.Opacity = 0;
					this.IsVisible = true;
					this.FadeTo(1, 100);
				});
			}
			else
			{
				this.PopulateMenu();
				this.IsVisible = true;
			}
		}

		private void Hide()
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				// IsVisible is cleared only after the fade-out finishes, so the fade is seen
				// before the view leaves the layout.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await this.FadeTo(0, 100);
					this.IsVisible = false;
				});
			}
			else
			{
				this.IsVisible = false;
			}
		}

		private void PopulateMenu()
		{
			// No children means a first show or a replaced Items list. Otherwise the buttons
			// already match items one-to-one.
			if (this.Content == null || ((StackLayout)this.Content).Children.Count == 0)
			{
				this.AddOptions();
			}
			else
			{
				this.RestoreOptionsVisibility();
			}
		}

		private void AddOptions()
		{
			// An empty list creates nothing and leaves Content unchanged, so the next show tries
			// again.
			if (this.items.Count > 0)
			{
				if (this.Content == null)
				{
					var menuListWrapper = new StackLayout
					{
						BackgroundColor = Color.White,
						WidthRequest = 270,
						Spacing = 0,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						Padding = new Thickness(0, 8)
					};

					this.Content = menuListWrapper;
				}

				var stackLayout = (StackLayout)this.Content;

				foreach (var o in this.items)
				{
					var option = new Button
					{
						HeightRequest = 50,
						Padding = new Thickness(16, 0),
						FontSize = 16,
						TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
						ImageSource = o.Icon,
						Text = o.Caption,
						Command = new Command(() =>
						{
							// Each button captures its own MenuOption, so the name sent is the one
							// it was built from.
							this.SelectedOptionCommand?.Execute(o.Name);
						}),
						IsVisible = o.IsVisible
					};

					option.Effects.Add(new ButtonContentEffect() {
						ContentAlignment = LayoutAlignment.Start,
						Spacing = string.IsNullOrEmpty(o.Icon) ? (int?)0 : 16,
						AllCaps = false
					});

					stackLayout.Children.Add(option);
				}
			}
		}

		private void RestoreOptionsVisibility()
		{
			// Relies on button i having been built from items[i]. Only visibility is resynced,
			// while captions and icons stay as first built.
			for (int i = 0; i < this.items.Count; i++)
			{
				if (((StackLayout)this.Content).Children[i].IsVisible != this.items[i].IsVisible)
				{
					((StackLayout)this.Content).Children[i].IsVisible = this.items[i].IsVisible;
				}
			}
		}
	}
}
