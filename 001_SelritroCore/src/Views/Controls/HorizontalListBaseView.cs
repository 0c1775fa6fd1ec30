using System.Windows.Input;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls {
    /// <summary>
    /// Base of the horizontal group rows: the group name and the "more" link sit on the top 25
    /// units, and each subclass places its own content from y 35. The binding context is the
    /// CollectionHeader of the group, which is also what SeeMoreCommand receives.
    /// </summary>
    public class HorizontalListBaseView : AbsoluteLayout {
        public static readonly BindableProperty SeeMoreCommandProperty =
            BindableProperty.Create(nameof(SeeMoreCommand), typeof(ICommand), typeof(HorizontalListBaseView));

        public static readonly BindableProperty ShowSeeMoreProperty =
            BindableProperty.Create(nameof(ShowSeeMore), typeof(bool), typeof(HorizontalListBaseView), true, propertyChanged: OnShowSeeMoreChanged);

        private readonly Label groupName;
        private readonly Button seeMore;

        public HorizontalListBaseView() {
            groupName = new Label {
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                // The right margin keeps a long name clear of the "more" link.
                Margin = new Thickness(0, 0, 100, 0)
            };

            // x stays an absolute 16 while width 1 spans the layout; height is a fixed 25.
            AbsoluteLayout.SetLayoutBounds(groupName, new Rectangle(16, 0, 1, 25));
            AbsoluteLayout.SetLayoutFlags(groupName, AbsoluteLayoutFlags.WidthProportional);

            seeMore = new Button {
                TextColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                FontSize = 14,
                Padding = new Thickness(16, 0),
                Text = Strings.Strings.MoreButton,
                HeightRequest = 25,
                // The bindable command is read at tap time, so a command set later is used too.
                Command = new Command(() => SeeMoreCommand?.Execute(BindingContext)),
                Effects = { new ButtonContentEffect() }
            };

            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    seeMore.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    seeMore.FontFamily = "sans-serif-medium";
                    break;
            }

            // x = 1 with XProportional pins the link to the right edge at its natural width.
            AbsoluteLayout.SetLayoutBounds(seeMore, new Rectangle(1, 0, AbsoluteLayout.AutoSize, 25));
            AbsoluteLayout.SetLayoutFlags(seeMore, AbsoluteLayoutFlags.XProportional);

            Padding = new Thickness(0, 10);

            Children.Add(groupName);
            Children.Add(seeMore);
        }

        public ICommand SeeMoreCommand {
            get => (ICommand)GetValue(SeeMoreCommandProperty);
            set => SetValue(SeeMoreCommandProperty, value);
        }

        public bool ShowSeeMore {
            get => (bool)GetValue(ShowSeeMoreProperty);
            set => SetValue(ShowSeeMoreProperty, value);
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            if (BindingContext is CollectionHeader collectionHeader) {
                groupName.Text = collectionHeader.Name;
            }
        }

        static void OnShowSeeMoreChanged(BindableObject bindable, object oldValue, object newValue) {
            ((HorizontalListBaseView)bindable).seeMore.IsVisible = (bool)newValue;
        }
    }
}
