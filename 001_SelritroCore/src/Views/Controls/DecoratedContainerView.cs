/*
 * Builds a titled card: a white box with a thin rounded outline, a circular badge holding an icon
 * that straddles the box's top edge, an optional header with title and subtitle above a divider,
 * and a slot for caller-supplied content beneath. The constructor creates every child view once
 * and places it on a four-row, three-column grid. The bindable properties never rebuild that
 * layout; their change callbacks only copy new values into the existing children. Title and
 * Subtitle share one rule, kept by UpdateTitleContainerVisibility: the header and its divider show
 * only while at least one of the two labels has text.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class DecoratedContainerView : Grid
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create("Icon", typeof(string), typeof(DecoratedContainerView), null,
                                    BindingMode.OneWay, null, OnIconChanged);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(DecoratedContainerView), null,
                                    BindingMode.OneWay, null, OnTitleChanged);

        public static readonly BindableProperty SubtitleProperty =
            BindableProperty.Create("Subtitle", typeof(string), typeof(DecoratedContainerView), null,
                                    BindingMode.OneWay, null, OnSubtitleChanged);
        
        /// <summary>
        /// The default color is read from the application resources when this static field is
        /// initialized. Application.Current must therefore already hold a resource keyed BoxContent
        /// the first time this type is used, or the type initializer fails.
        /// </summary>
        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create("TitleColor", typeof(Color), typeof(DecoratedContainerView), 
                                    (Color)Application.Current.Resources["BoxContent"], BindingMode.OneWay, null, OnTitleColorChanged);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create("Content", typeof(View), typeof(DecoratedContainerView), null,
                                    BindingMode.OneWay, null, OnContentChanged);

        /// <summary>
        /// Child views are created once in the constructor, and the property-changed callbacks
        /// write into them rather than replacing them.
        /// </summary>
        private Label title;
        private Label subtitle;
        private StackLayout titleContainer;

        private Image icon;

        private BoxView circleBorder;
        private BoxView circleBackground;

        private BoxView gridBorder;
        private BoxView gridBackground;

        private BoxView headerDivider;

        private ContentView mainContainer;

        public DecoratedContainerView()
        {
            // Sizes are in device-independent units. The 50-unit circle gets a 48-unit inner disc
            // (50 - 1 * 2), which leaves a 1-unit ring of border color around it.
            int iconSize = 22;
            int border = 1;
            int circleDiameter = 50;
            int circleBackgroundDiameter = circleDiameter - border * 2;

            icon = new Image
            {
                WidthRequest = iconSize,
                HeightRequest = iconSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The icon, circle border and circle background all span rows 0 and 1 of the middle
            // column, so they stack in one 50 by 50 cell.
            Grid.SetRow(icon, 0);
            Grid.SetRowSpan(icon, 2);
            Grid.SetColumn(icon, 1);

            // A corner radius of half the side turns the square BoxView into a disc: 50 / 2 = 25.
            circleBorder = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["BoxBorder"],
                CornerRadius = circleDiameter / 2
            };
            Grid.SetRow(circleBorder, 0);
            Grid.SetRowSpan(circleBorder, 2);
            Grid.SetColumn(circleBorder, 1);

            // Inset by the 1-unit margin and rounded to 48 / 2 = 24, this white disc covers all of
            // circleBorder except a 1-unit ring.
            circleBackground = new BoxView
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(border),
                CornerRadius = circleBackgroundDiameter / 2
            };
            Grid.SetRow(circleBackground, 0);
            Grid.SetRowSpan(circleBackground, 2);
            Grid.SetColumn(circleBackground, 1);

            // Takes the TitleColor default, because no value has been set yet during construction;
            // later colors arrive through OnTitleColorChanged. The label stays hidden until a
            // non-empty Title is set.
            title = new Label
            {
                TextColor = TitleColor,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };
            // Android gets a larger medium-weight font family; other platforms get a bold 16-point
            // label.
            if (Device.RuntimePlatform == "Android")
            {
                title.FontSize = 18;
                title.FontFamily = "sans-serif-medium";
            }
            else
            {
                title.FontSize = 16;
                title.FontAttributes = FontAttributes.Bold;
            }

            subtitle = new Label
            {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                FontSize = 14,
                Margin = new Thickness(0,2,0,0),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            // Stacks the title and subtitle vertically. It stays hidden until
            // UpdateTitleContainerVisibility finds text in one of them.
            titleContainer = new StackLayout
            {
                IsVisible = false
            };

            if (Device.RuntimePlatform == "Android")
            {
                titleContainer.Padding = new Thickness(16, 14, 16, 18);
                titleContainer.Spacing = 4;
            }
            else
            {
                titleContainer.Padding = new Thickness(16, 16, 16, 20);
            }

            titleContainer.Children.Add(title);
            titleContainer.Children.Add(subtitle);
            Grid.SetRow(titleContainer, 2);
            Grid.SetColumn(titleContainer, 0);
            Grid.SetColumnSpan(titleContainer, 3);

            // This 1-unit line sits at the bottom of the header row. It is inset by the border
            // width on each side so it stops at the inner edge of the outline, and it shows and
            // hides together with titleContainer.
            headerDivider = new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(border, 0),
                BackgroundColor = (Color)Application.Current.Resources["Separator"],
                VerticalOptions = LayoutOptions.End,
                IsVisible = false
            };
            Grid.SetRow(headerDivider, 2);
            Grid.SetColumn(headerDivider, 0);
            Grid.SetColumnSpan(headerDivider, 3);

            // The box starts at row 1, the lower half of the circle's cell, so the circle overlaps
            // the box's top edge by 25 units. Spanning rows 1 to 3 takes in the header and content
            // rows.
            gridBorder = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["BoxBorder"],
                CornerRadius = 2
            };
            Grid.SetRow(gridBorder, 1);
            Grid.SetRowSpan(gridBorder, 3);
            Grid.SetColumn(gridBorder, 0);
            Grid.SetColumnSpan(gridBorder, 3);

            // This uses the same 1-unit inset as the circle: a white fill laid over the border
            // color leaves a 1-unit outline.
            gridBackground = new BoxView
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(border),
                CornerRadius = 2
            };
            Grid.SetRow(gridBackground, 1);
            Grid.SetRowSpan(gridBackground, 3);
            Grid.SetColumn(gridBackground, 0);
            Grid.SetColumnSpan(gridBackground, 3);

            // One-unit side and bottom margins keep the content inside the box outline. There is
            // no top margin.
            mainContainer = new ContentView
            {
                Margin = new Thickness(border, 0, border, border)
            };
            Grid.SetRow(mainContainer, 3);
            Grid.SetColumn(mainContainer, 0);
            Grid.SetColumnSpan(mainContainer, 3);

            // Rows 0 and 1 are 25 units each, so together they equal the circle's 50-unit height.
            // Rows 2 (header) and 3 (content) size to what they hold.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = circleDiameter / 2 },
                new RowDefinition { Height = circleDiameter / 2 },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };

            // The fixed 50-unit middle column holds the circle, and the two star columns share the
            // remaining width equally, which centers the circle.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = circleDiameter },
                new ColumnDefinition { Width = GridLength.Star }
            };

            // Zero spacing keeps rows 0 and 1 adjacent, so the two halves of the circle meet with
            // no gap.
            RowSpacing = 0;
            ColumnSpacing = 0;

            // Order matters because children added later draw on top. The box comes first, then
            // the circle that overlaps its edge, then the icon over the circle, then the header,
            // divider and content.
            Children.Add(gridBorder);
            Children.Add(gridBackground);
            Children.Add(circleBorder);
            Children.Add(circleBackground);
            Children.Add(icon);
            Children.Add(titleContainer);
            Children.Add(headerDivider);
            Children.Add(mainContainer);
        }
        
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Subtitle
        {
            get => (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }
        
        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null Icon is ignored, which leaves the previous source in place. A string is
            // converted implicitly to an ImageSource on assignment.
            if (newValue != null)
            {
                DecoratedContainerView box = (DecoratedContainerView)bindable;

                if (box.icon != null)
                {
                    box.icon.Source = (string)newValue;
                }
            }
        }

        private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DecoratedContainerView box = (DecoratedContainerView)bindable;

            if (box.title != null)
            {
                box.title.Text = (string)newValue;
                // An empty or null title hides its label, and then the shared header rule is
                // re-evaluated.
                box.title.IsVisible = !string.IsNullOrEmpty(box.title.Text);
                box.UpdateTitleContainerVisibility();
            }
        }

        private static void OnSubtitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DecoratedContainerView box = (DecoratedContainerView)bindable;

            if (box.subtitle != null)
            {
                box.subtitle.Text = (string)newValue;
                // This follows the same rule as the title: no text hides the subtitle label, and
                // the header visibility is rechecked.
                box.subtitle.IsVisible = !string.IsNullOrEmpty(box.subtitle.Text);
                box.UpdateTitleContainerVisibility();
            }
        }

        private static void OnTitleColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                DecoratedContainerView box = (DecoratedContainerView)bindable;

                if (box.title != null)
                {
                    box.title.TextColor = (Color)newValue;
                }
            }
        }

        private static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null Content is ignored, so the view placed earlier stays in mainContainer.
            if (newValue != null)
            {
                DecoratedContainerView box = (DecoratedContainerView)bindable;

                if (box.mainContainer != null)
                {
                    box.mainContainer.Content = (View)newValue;
                }
            }
        }

        /// <summary>
        /// Shows the header and divider when either label is visible, and hides them only when both
        /// are hidden. For example, Title "A" with no subtitle shows the header; setting Title to
        /// "" then hides the title, finds the subtitle hidden too, and hides the header and divider
        /// again.
        /// </summary>
        private void UpdateTitleContainerVisibility()
        {
            // Nothing happens unless all three views exist.
            if (titleContainer != null && title != null && subtitle != null)
            {
                if (!titleContainer.IsVisible)
                {
                    if (title.IsVisible || subtitle.IsVisible)
                    {
                        titleContainer.IsVisible = true;
                        headerDivider.IsVisible = true;
                    }
                }
                else if (titleContainer.IsVisible && !title.IsVisible && !subtitle.IsVisible)
                {
                    titleContainer.IsVisible = false;
                    headerDivider.IsVisible = false;
                }
            }
        }
    }
}
