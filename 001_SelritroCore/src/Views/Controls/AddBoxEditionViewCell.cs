/*
 * Renders one box edition as a card of layered views in an AbsoluteLayout: a darkened cover, a
 * next-issues tag, an add/added icon, a premiere badge, the title and the subtitle. When the cell
 * is bound to a BoxEdition, OnBindingContextChanged fills these views from it. SetStatus switches
 * the tag colour and icon between the added and not-added looks. SetStatus runs both from the
 * model's AddedToBox on rebinding and from the bindable IsAdded property when it changes. Tapping
 * the cover runs AddEditionCommand only while IsAdded is false, and tapping the title runs
 * NavigateToEditionCommand; both receive the bound BoxEdition.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AddBoxEditionViewCell : ViewCell
    {
        Frame mainContainer;
        AbsoluteLayout content;
        Image cover;
        BoxView coverFilter;
        Label nextIssues;
        Label title;
        Label format;
        Label newEdition;
        ContentView newEditionContainer, nextIssuesContainer;
        Image addIcon;

        public AddBoxEditionViewCell()
        {
            // Shared by the cover, its dark filter and the premiere badge's vertical position, so
            // changing it moves all three together.
            var COVER_HEIGHT = 110;

            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
                GestureRecognizers = {
                    new TapGestureRecognizer{ Command = new Command(() => { if(!IsAdded) AddEditionCommand?.Execute(BindingContext as BoxEdition); } )}
                }
            };

            // With only WidthProportional set, the cover spans the full width while x, y and
            // height stay absolute: from the top, 110 units high.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0, 1, COVER_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.WidthProportional);

            // The filter is added after the cover, so it draws on top and dims it;
            // InputTransparent keeps cover taps working through it.
            coverFilter = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.55,
                InputTransparent = true
            };

            AbsoluteLayout.SetLayoutBounds(coverFilter, new Rectangle(0, 0, 1, COVER_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(coverFilter, AbsoluteLayoutFlags.WidthProportional);

            nextIssues = new Label
            {
                TextColor = (Color)Application.Current.Resources["BoxActiveCollections"],
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                nextIssues.FontFamily = "sans-serif-medium";
            }
            else
            {
                nextIssues.FontAttributes = FontAttributes.Bold;
            }

            nextIssuesContainer = new ContentView
            {
                BackgroundColor = (Color)Application.Current.Resources["BoxEditionInfoBackground"],
                Padding = new Thickness(10, 7),
                Content = nextIssues,
                InputTransparent = true
            };

            // No layout flags are set, so this tag sits at an absolute 10 units from the top,
            // against the left edge, sized to its text.
            AbsoluteLayout.SetLayoutBounds(nextIssuesContainer, new Rectangle(0, 10, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            addIcon = new Image
            {
                Source = "box_add_series.png",
                WidthRequest = 24,
                HeightRequest = 24,
                Margin = new Thickness(0, 0, 10, 0),
                InputTransparent = true
            };
            // XProportional x = 1 right-aligns the icon. Its width of 34 is the 24-unit image plus
            // its 10-unit right margin, so the image ends 10 units from the card's edge.
            AbsoluteLayout.SetLayoutBounds(addIcon, new Rectangle(1, 10, 34, 24));
            AbsoluteLayout.SetLayoutFlags(addIcon, AbsoluteLayoutFlags.XProportional);

            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["Title"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                GestureRecognizers =
                        {
                            new TapGestureRecognizer { Command = new Command(() => { NavigateToEditionCommand?.Execute(BindingContext as BoxEdition); } ) }
                        }
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                title.FontSize = 16;
               title.FontFamily = "sans-serif-medium";
                title.Margin = new Thickness(10, 0, 10, 28);
            }
            else
            {
                title.FontSize = 15;
                title.FontAttributes = FontAttributes.Bold;
                title.Margin = new Thickness(10, 0, 10, 30);
            }

            // Proportional position (0, 1) pins the title to the bottom-left. The bottom margin of
            // 28 on Android or 30 elsewhere lifts it above the subtitle row.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.PositionProportional);

            newEdition = new Label
            {
                Text = Strings.Strings.Premiere.ToUpperInvariant(),
                TextColor = Color.White,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                newEdition.FontFamily = "sans-serif-medium";
            }
            else
            {
                newEdition.FontAttributes = FontAttributes.Bold;
            }

            newEditionContainer = new ContentView
            {
                HeightRequest = 22,
                Padding = new Thickness(10, 0),
                BackgroundColor = (Color)Application.Current.Resources["BoxNewEdition"],
                Content = newEdition,
                Opacity = 0
            };

            // Placed at 110 − 22 = 88 so the 22-high badge sits flush on the cover's bottom edge;
            // it starts invisible and is shown per item.
            AbsoluteLayout.SetLayoutBounds(newEditionContainer, new Rectangle(0, COVER_HEIGHT - 22, AbsoluteLayout.AutoSize, 22));

            format = new Label
            {
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                Margin = new Thickness(10, 0),
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            };

            // Absolute y 148 and height 22 put the subtitle row at 148 to 170, inside the 190-high
            // frame.
            AbsoluteLayout.SetLayoutBounds(format, new Rectangle(0, 148, 1, 22));
            AbsoluteLayout.SetLayoutFlags(format, AbsoluteLayoutFlags.WidthProportional);

            content = new AbsoluteLayout
            {
                Padding = new Thickness(0, 0, 0, 10),
            };

            // Children are drawn in insertion order, so this order sets the layering: cover first,
            // then filter, then the overlays and the texts on top.
            content.Children.Add(cover);
            content.Children.Add(coverFilter);
            content.Children.Add(nextIssuesContainer);
            content.Children.Add(addIcon);
            content.Children.Add(newEditionContainer);
            content.Children.Add(title);
            content.Children.Add(format);

            mainContainer = new Frame
            {
                HeightRequest = 190,
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Margin = new Thickness(10, 5),
                CornerRadius = 2,
                HasShadow = false,
                IsClippedToBounds = true,
                Content = content
            };

            View = mainContainer;
        }

        public static readonly BindableProperty IsAddedProperty =
            BindableProperty.Create(nameof(IsAdded), typeof(bool), typeof(AddBoxEditionViewCell), false, BindingMode.TwoWay,
                propertyChanged: OnIsAddedChanged);

        public bool IsAdded
        {
            get => (bool)GetValue(IsAddedProperty);
            set => SetValue(IsAddedProperty, value);
        }

        public static readonly BindableProperty NavigateToEditionCommandProperty =
            BindableProperty.Create(nameof(NavigateToEditionCommand), typeof(ICommand), typeof(AddBoxEditionViewCell), null, BindingMode.TwoWay);

        public ICommand NavigateToEditionCommand
        {
            get => (ICommand)GetValue(NavigateToEditionCommandProperty);
            set => SetValue(NavigateToEditionCommandProperty, value);
        }

        public static readonly BindableProperty AddEditionCommandProperty =
            BindableProperty.Create(nameof(AddEditionCommand), typeof(ICommand), typeof(AddBoxEditionViewCell), null, BindingMode.TwoWay);

        public ICommand AddEditionCommand
        {
            get => (ICommand)GetValue(AddEditionCommandProperty);
            set => SetValue(AddEditionCommandProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is BoxEdition item)
            {
                // Clearing the source first makes a reused cell drop the previous edition's cover
                // before the new image source is assigned.
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(item.Cover, CommonEnums.ImageType.Medium);
                title.Text = item.Title;
                // An empty or null NextIssue shows the generic text. A value such as "12" is
                // formatted into the ReceiveNumberAndLater pattern instead.
                nextIssues.Text = string.IsNullOrEmpty(item.NextIssue) ? Strings.Strings.ReceiveNextIssue : string.Format(Strings.Strings.ReceiveNumberAndLater, item.NextIssue);
                // The premiere badge becomes visible only when no issues have been published. For
                // example, PublishedIssues 0 gives opacity 1, and 3 gives 0.
                newEditionContainer.Opacity = item.PublishedIssues != 0 ? 0 : 1;
                format.Text = item.Subtitle;
                // This sets the look from the model's AddedToBox directly, without changing
                // IsAdded, which is the value the cover tap checks.
                SetStatus(item.AddedToBox);
            }
        }

        /// <summary>
        /// Bindable callbacks fire only on an actual change, so setting IsAdded to false when it is
        /// already false does not reach SetStatus.
        /// </summary>
        static void OnIsAddedChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            (bindable as AddBoxEditionViewCell).SetStatus((bool)newValue);
        }

        /// <summary>
        /// The tag's text colour doubles as the current state. White means added and the resource
        /// colour means not added, so a call that matches the present state changes nothing. The
        /// constructor starts in the not-added look, so a first SetStatus(false) is a no-op.
        /// </summary>
        void SetStatus(bool addedToBox)
        {
            if (addedToBox && nextIssues.TextColor != Color.White)
            {
                nextIssues.TextColor = Color.White;
                addIcon.Source = "box_series_added.png";
            }
            else if (!addedToBox && nextIssues.TextColor != (Color)Application.Current.Resources["BoxActiveCollections"])
            {
                nextIssues.TextColor = (Color)Application.Current.Resources["BoxActiveCollections"];
                addIcon.Source = "box_add_series.png";
            }
        }
    }
}
