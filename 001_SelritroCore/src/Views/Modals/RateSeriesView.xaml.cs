/*
 * Runs a modal page where a series is rated step by step in a carousel, after which the user can
 * leave a comment and then sees a thank-you panel. The constructor builds three item templates in
 * code and hands them to a template selector on the carousel. While the page is attached it
 * listens to the view model's property changes and reacts to three of them: it dims or enables the
 * continue button, shows or hides a comment overlay, and adds a thanks overlay. Both overlays are
 * created only when first needed, kept in fields and laid over the grid's first three rows.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Controls;
using Selritro.Core.DataTemplateSelectors;
using Selritro.Core.Effects;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateSeriesView : ContentPageBase<RateSeriesViewModel>
    {
        /// <summary>
        /// Null until ShowCommentView first becomes true; after that the same instance is shown and
        /// hidden, so Hide is only reached when it exists.
        /// </summary>
        private CommentView commentView;
        /// <summary>
        /// Built at most once and never removed from the grid afterwards.
        /// </summary>
        private ThanksView thanksReviewView;

        public RateSeriesView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it assigns carousel.ItemTemplate and the
            // carousel field is set from the XAML there.
            InitializeTemplateSelector();
        }

        protected override void OnAttached()
        {
            // Paired with the unsubscribe in OnDetached; without it the view model's event would
            // keep referencing the page and keep driving its controls after it left the screen.
            this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDetached()
        {
            this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names are compared with nameof, so an event with a null or empty PropertyName
            // matches no branch and nothing is refreshed.
            if (e.PropertyName == nameof(this.ViewModel.AllowContinue))
            {
                this.UpdateContinueButton();
            }
            else if (e.PropertyName == nameof(this.ViewModel.ShowCommentView))
            {
                this.ManageCommentView();
            }
            else if (e.PropertyName == nameof(this.ViewModel.ShowThanksView))
            {
                // Runs on every change of ShowThanksView, whatever the new value; BuildThanksView
                // only does work on the first call. It is async void, so this handler returns
                // before the panel's Show finishes.
                this.BuildThanksView();
            }
        }

        private void ManageCommentView()
        {
            if (this.ViewModel.ShowCommentView)
            {
                if (this.commentView == null)
                {
                    // The comment limit depends on the header: ComicId 42 gives MaxLength 1000,
                    // while ComicId 0 or below gives 2000. Finishing the comment runs the view
                    // model's FinishReviewCommand.
                    this.commentView = new CommentView()
                    {
                        Title = string.Format(Strings.Strings.ReviewingComic, this.ViewModel.Header.SerieTitle) ?? "",
                        DoneCommand = this.ViewModel.FinishReviewCommand,
                        MaxLength = this.ViewModel.Header.ComicId > 0 ? 1000 : 2000
                    };
                    // Starting at row 0 and spanning three rows lets the overlay cover the page
                    // content. Added last, it is drawn above the grid's earlier children.
                    this.commentView.SetValue(Grid.RowProperty, 0);
                    this.commentView.SetValue(Grid.RowSpanProperty, 3);
                    this.contentGrid.Children.Add(this.commentView);
                    this.commentView.Show();
                }
                else
                {
                    this.commentView.Show();
                }
            }
            else if (this.commentView != null)
            {
                // Hiding leaves the view in the grid, so the next Show reuses it rather than
                // building it again.
                this.commentView.Hide();
            }
        }

        /// <summary>
        /// Being async void, any exception thrown while awaiting Show cannot reach the caller.
        /// </summary>
        private async void BuildThanksView()
        {  
            if (this.thanksReviewView == null)
            {
                this.thanksReviewView = new ThanksView
                {
                    Title = Strings.Strings.ThanksForReview,
                    Caption = Strings.Strings.YourReviewHelps,
                    Image = "review_thanks.png",
                    DoneCommand = this.ViewModel.GoBackCommand
                };
                this.thanksReviewView.SetValue(Grid.RowProperty, 0);
                this.thanksReviewView.SetValue(Grid.RowSpanProperty, 3);
                this.contentGrid.Children.Add(this.thanksReviewView);
                // Show is awaited only on this first creation; later calls skip the whole block.
                await this.thanksReviewView.Show();
            }
        }

        private void UpdateContinueButton()
        {
            // With AllowContinue false the button ignores taps (InputTransparent true) and is
            // drawn at 0.7 opacity. This runs only when the property changes, so until then the
            // button keeps the state set in the XAML.
            this.nextButton.InputTransparent = !this.ViewModel.AllowContinue;
            this.nextButton.Opacity = this.ViewModel.AllowContinue ? 1 : 0.7;
        }

        private void InitializeTemplateSelector()
        {
            // Each template's factory runs whenever the carousel creates an item view, so every
            // item gets its own controls. Each root is 200 high and holds a white card 156 high,
            // inset 16 on both sides.
            var defaultRateTemplate = new DataTemplate(() =>
            {
                var root = new AbsoluteLayout { HeightRequest = 200 };

                var frame = new Frame
                {
                    BackgroundColor = Color.White,
                    CornerRadius = 2,
                    HasShadow = false,
                    Margin = new Thickness(16, 0)
                };
                // WidthProportional makes the width of 1 mean the layout's full width, while x, y
                // and the height of 156 stay absolute units.
                AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0, 0, 1, 156));
                AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.WidthProportional);

                var titleLabel = new Label
                {
                    FontSize = 16,
                    Text = Strings.Strings.YouHaveRatedWith,
                    TextColor = (Color) Application.Current.Resources["DefaultText"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // With XProportional, an x of 0.5 centres the label horizontally; y 16 is
                // absolute.
                AbsoluteLayout.SetLayoutBounds(titleLabel, new Rectangle(0.5, 16, 1, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(titleLabel, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);

                var ratingView = new EditableRatingControlView();
                // "Rate" resolves against the carousel item, and TwoWay writes a tapped rating
                // back to it. The command is given the page view model as its explicit source,
                // since the item is the binding context here.
                ratingView.SetBinding(EditableRatingControlView.RatingProperty, new Binding("Rate", BindingMode.TwoWay));
                ratingView.SetBinding(EditableRatingControlView.RateCommandProperty, new Binding("ChangeDefaultRateCommand", source: this.ViewModel));
                AbsoluteLayout.SetLayoutBounds(ratingView, new Rectangle(0, 55, 1, 44));
                AbsoluteLayout.SetLayoutFlags(ratingView, AbsoluteLayoutFlags.WidthProportional);
                
                var ratingLabel = new Label
                {
                    FontSize = 14,
                    TextColor = (Color) Application.Current.Resources["TextLightGray"],
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // This text comes from the page view model, not from the item.
                ratingLabel.SetBinding(Label.TextProperty, new Binding("DefaultRateDescription", source: this.ViewModel));
                AbsoluteLayout.SetLayoutBounds(ratingLabel, new Rectangle(0, 110, 1, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(ratingLabel, AbsoluteLayoutFlags.WidthProportional);

                root.Children.Add(frame);
                root.Children.Add(titleLabel);
                root.Children.Add(ratingView);
                root.Children.Add(ratingLabel);

                return root;
            });
            var rateStepTemplate = new DataTemplate(() =>
            {
                var root = new AbsoluteLayout { HeightRequest = 200 };

                var frame = new Frame
                {
                    BackgroundColor = Color.White,
                    CornerRadius = 2,
                    HasShadow = false,
                    Margin = new Thickness(16, 0)
                };
                AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0, 0, 1, 156));
                AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.WidthProportional);

                var titleLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Caption, Description and Rate all bind to the current carousel item.
                titleLabel.SetBinding(Label.TextProperty, new Binding("Caption"));

                // A corner radius of 13 is half the height of 26, which gives the caption fully
                // round ends. Its auto-sized width then fits the text.
                var categoryFrame = new Frame
                {
                    HeightRequest = 26,
                    CornerRadius = 13,
                    HasShadow = false,
                    Padding = new Thickness(8, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = (Color) Application.Current.Resources["RateSeriesCategory"],
                    Content = titleLabel
                };
                AbsoluteLayout.SetLayoutBounds(categoryFrame, new Rectangle(0.5, 16, AbsoluteLayout.AutoSize, 26));
                AbsoluteLayout.SetLayoutFlags(categoryFrame, AbsoluteLayoutFlags.XProportional);

                var descriptionLabel = new Label
                {
                    FontSize = 16,
                    TextColor = (Color) Application.Current.Resources["DefaultText"],
                    HorizontalTextAlignment = TextAlignment.Center
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                AbsoluteLayout.SetLayoutBounds(descriptionLabel, new Rectangle(0, 60, 1, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(descriptionLabel, AbsoluteLayoutFlags.WidthProportional);

                var ratingView = new EditableRatingControlView();
                ratingView.SetBinding(EditableRatingControlView.RatingProperty, new Binding("Rate", BindingMode.TwoWay));
                // Binds ChangeRateCommand rather than ChangeDefaultRateCommand, so ratings on
                // these steps go to a separate view model command.
                ratingView.SetBinding(EditableRatingControlView.RateCommandProperty, new Binding("ChangeRateCommand", source: this.ViewModel));
                AbsoluteLayout.SetLayoutBounds(ratingView, new Rectangle(0, 94, 1, 44));
                AbsoluteLayout.SetLayoutFlags(ratingView, AbsoluteLayoutFlags.WidthProportional);

                root.Children.Add(frame);
                root.Children.Add(categoryFrame);
                root.Children.Add(descriptionLabel);
                root.Children.Add(ratingView);
                
                return root;
            });
            // This card has no rating control; it offers a button that opens the comment overlay.
            var reviewTemplate = new DataTemplate(() =>
            {
                var root = new AbsoluteLayout { HeightRequest = 200 };

                var frame = new Frame
                {
                    BackgroundColor = Color.White,
                    CornerRadius = 2,
                    HasShadow = false,
                    Margin = new Thickness(16, 0)
                };
                AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0, 0, 1, 156));
                AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.WidthProportional);

                var descriptionLabel = new Label
                {
                    FontSize = 16,
                    TextColor = (Color) Application.Current.Resources["DefaultText"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = Strings.Strings.ShareYourExperience
                };
                AbsoluteLayout.SetLayoutBounds(descriptionLabel, new Rectangle(0, 16, 1, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(descriptionLabel, AbsoluteLayoutFlags.WidthProportional);

                // A height of 36 with corner radius 18 rounds the button's ends fully. Its width
                // is auto-sized and it is centred by the XProportional x of 0.5.
                var leaveCommentButton = new Button
                {
                    HeightRequest = 36,
                    Padding = new Thickness(16, 0),
                    BorderWidth = 1,
                    CornerRadius = 18,
                    BackgroundColor = Color.White,
                    BorderColor = (Color) Application.Current.Resources["RateSeriesReview"],
                    TextColor = (Color) Application.Current.Resources["RateSeriesReview"],
                    Text = Strings.Strings.LeaveAComment,
                    FontAttributes = Device.RuntimePlatform == Device.Android
                        ? FontAttributes.None
                        : FontAttributes.Bold,
                    Command = new Command(() => { this.ViewModel.ShowCommentViewCommand?.Execute(null); }),
                    Effects = { new ButtonContentEffect()}
                };
                // On Android the button uses the sans-serif-medium family instead of bold,
                // matching the FontAttributes choice above.
                if (Device.RuntimePlatform == Device.Android)
                {
                    leaveCommentButton.FontFamily = "sans-serif-medium";
                }
                AbsoluteLayout.SetLayoutBounds(leaveCommentButton, new Rectangle(0.5, 64, AbsoluteLayout.AutoSize, 36));
                AbsoluteLayout.SetLayoutFlags(leaveCommentButton, AbsoluteLayoutFlags.XProportional);

                var helpLabel = new Label
                {
                    FontSize = 14,
                    TextColor = (Color) Application.Current.Resources["HighlightRed"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = Strings.Strings.HelpOtherUsers
                };
                AbsoluteLayout.SetLayoutBounds(helpLabel, new Rectangle(0, 114, 1, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(helpLabel, AbsoluteLayoutFlags.WidthProportional);

                root.Children.Add(frame);
                root.Children.Add(descriptionLabel);
                root.Children.Add(leaveCommentButton);
                root.Children.Add(helpLabel);
                
                return root;
            });
            
            // The selector picks one of the three templates for each carousel item; the views come
            // from the factories above.
            this.carousel.ItemTemplate = new SeriesRateTemplateSelector
            {
                DefaultRateTemplate = defaultRateTemplate,
                RateStepTemplate = rateStepTemplate,
                ReviewTemplate = reviewTemplate
            };
        }

    }
}
