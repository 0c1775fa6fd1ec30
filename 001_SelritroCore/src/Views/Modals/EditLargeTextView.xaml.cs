/*
 * A modal page for editing a block of text against a character limit taken from the view model; it
 * hands the trimmed text to the view model's done command. The constructor fills in the editor and
 * the remaining-count label. The text-changed handler then keeps the count, the send button's
 * opacity and the label colour in step. A warning flash plays once each time the text crosses the
 * limit. Submitting while over the limit replays the flash instead of sending.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditLargeTextView : Base.ContentPageBase<EditLargeTextViewModel>
	{
		/// <summary>
		/// Set when the text first goes over the limit and cleared once it drops back within it, so
		/// the flash plays once per crossing rather than on every keystroke.
		/// </summary>
		private bool warningAnimationPlayed;
		private Color charCountDefaultColor;
		private Color charCountExceededColor;

		public EditLargeTextView(IViewModel vm) : base(vm)
		{
			InitializeComponent();

			// Set texts
			title.Text = ViewModel.Title;
			myEditor.Placeholder = ViewModel.Placeholder;
			if (!string.IsNullOrEmpty(ViewModel.DefaultText) && myEditor.Text != ViewModel.DefaultText)
			{
				myEditor.Text = ViewModel.DefaultText;
			}
			if (myEditor.Text != null)
			{
				// The label shows characters remaining and goes negative past the limit, e.g.
				// MaxLength 500 with 510 characters shows -10.
				reviewCharCountLabel.Text = (ViewModel.MaxLength - myEditor.Text.Length).ToString();
			}
			else
			{
				reviewCharCountLabel.Text = ViewModel.MaxLength.ToString();
			}

			// Store default color and color when warning animation finished
			charCountDefaultColor = (Color)Application.Current.Resources["DefaultTextAlt"];
			charCountExceededColor = (Color)Application.Current.Resources["HighlightRed"];

			// Subscribe to events
			myEditor.TextChanged += MyEditor_TextChanged;
			sendReview.Clicked += SendReview_Clicked;
		}

		~EditLargeTextView()
		{
			myEditor.TextChanged -= MyEditor_TextChanged;
			sendReview.Clicked -= SendReview_Clicked;
		}

		protected override async void OnAttached()
		{
			// Focus editor keyboard after animation
			await WaitForPageAnimation();
			myEditor.Focus();
		}

		private async void MyEditor_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (myEditor.Text != null)
			{
				// Update char count
				reviewCharCountLabel.Text = (ViewModel.MaxLength - myEditor.Text.Length).ToString();
				// Enabled button
				sendReview.Opacity = ((myEditor.Text.Length > 0 || !string.IsNullOrEmpty(ViewModel.DefaultText)) && myEditor.Text.Length <= ViewModel.MaxLength) ? 1 : 0.6;
				// Update UI state by char count limit
				if (myEditor.Text.Length > ViewModel.MaxLength)
				{
					// The colour is set after the awaited flash, so the label ends red whatever
					// colour the toggling leaves it on.
					if (!warningAnimationPlayed)
					{
						warningAnimationPlayed = true;
						await PlayWarningAnimation();
					}
					reviewCharCountLabel.TextColor = charCountExceededColor;
				}
				else
				{
					reviewCharCountLabel.TextColor = charCountDefaultColor;
					if (warningAnimationPlayed)
					{
						warningAnimationPlayed = false;
					}
				}
			}
			else
			{
				reviewCharCountLabel.Text = ViewModel.MaxLength.ToString();
				if (string.IsNullOrEmpty(ViewModel.DefaultText)) sendReview.Opacity = 0.6;
				reviewCharCountLabel.TextColor = charCountDefaultColor;
			}
		}

		private async void SendReview_Clicked(object sender, EventArgs e)
		{
			if (myEditor.Text != null)
			{
				// Whitespace-only input with no default text is cleared instead of sent; this
				// raises TextChanged, which resets the count to MaxLength.
				if (string.IsNullOrEmpty(ViewModel.DefaultText) && string.IsNullOrWhiteSpace(myEditor.Text))
				{
					myEditor.Text = string.Empty;
				}
				else if (myEditor.Text.Length > ViewModel.MaxLength)
				{
					await PlayWarningAnimation();
				}
				else
				{
					// The limit was checked on the untrimmed length. Setting Text to null next
					// goes through the handler's null branch, which resets the count and dims the
					// button when there is no default text.
					ViewModel.DoneCommand?.Execute(myEditor.Text.Trim());
					myEditor.Text = null;
				}
			}
		}

		private async Task PlayWarningAnimation()
		{
			// Six swaps at 100 ms take about 600 ms. An even number of swaps returns the label to
			// the colour it started with.
			for (var i = 0; i < 6; i++)
			{
				if (reviewCharCountLabel.TextColor == charCountDefaultColor)
				{
					reviewCharCountLabel.TextColor = charCountExceededColor;
				}
				else
				{
					reviewCharCountLabel.TextColor = charCountDefaultColor;
				}
				await Task.Delay(100);
			}
		}
	}
}
