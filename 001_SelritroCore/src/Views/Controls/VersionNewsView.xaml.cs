/*
 * A news overlay whose visibility follows the two-way bool ShowNews property: setting it true
 * fades the view in, and setting it false slides the inner container down and then fades it out.
 * The close button and a tap on the view both just set ShowNews to false, so every hide goes
 * through the property-changed callback.
 */
using System;
using Selritro.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class VersionNewsView : ContentView
	{
		/// <summary>
		/// TwoWay lets the close and tap paths write false back to the bound source.
		/// </summary>
		public static BindableProperty ShowNewsProperty = BindableProperty.Create("ShowNews", typeof(bool), typeof(VersionNewsView), false, BindingMode.TwoWay, null, OnShowNewsPropertyChanged);

		public VersionNewsView ()
		{
			InitializeComponent ();

			closeButton.Clicked += CloseButton_Clicked;

			GestureRecognizers.Add (new TapGestureRecognizer {
				Command = new Command (() => ShowNews = false)
			}); 
		}

		public bool ShowNews { 
			get { return (bool)GetValue (ShowNewsProperty); } 
			set { SetValue (ShowNewsProperty, value); }
		}

		static void OnShowNewsPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			VersionNewsView ctrl = (VersionNewsView)bindable;

			if (ctrl.ShowNews) {
				ctrl.Show ();
			} else {
				ctrl.Hide ();
			}
		}

		void CloseButton_Clicked(object sender, EventArgs e)
		{
			ShowNews = false;
		}

		async void Show() {
			// The guard stops repeated true values from restarting the fade, which starts from the
			// zero opacity that Hide leaves behind.
			if (!IsVisible) {
				IsVisible = true;

				await this.FadeTo (1, 100);
			}
		}

		async void Hide() {
			if (IsVisible) {
				// The panel slides down by its height; TranslationY is reset once hidden so a
				// later Show fades in the content.
				await newsContainer.TranslateTo(0, newsContainer.Height, 100);
				await this.FadeTo (0, 100);

				// Visibility is cleared only after both animations finish, so the slide and fade
				// stay on screen.
				IsVisible = false;
				newsContainer.TranslationY = 0;
			}
		}
	}
}
