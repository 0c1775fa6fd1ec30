/*
 * Draws one selectable option row: a caption, an optional description line below it, and a
 * radio-style icon on the right. The option data comes from a SuggestSearch binding context, and
 * the icon is switched on only when its Value matches the bindable SelectedValue. The icon is
 * updated both when the binding context changes and when SelectedValue changes, so it stays
 * correct whichever of the two is set first.
 */
using Xamarin.Forms;

using Selritro.Core.Models;
using Selritro.Core.Helpers;

namespace Selritro.Core.Views.Controls
{
    public class MyCollectionOptionItemView : AbsoluteLayout
    {
        #region Constructors

        public MyCollectionOptionItemView()
        {
            const int ICON_SIZE = 18;
            const double RIGHT_MARGIN = 16f;

            icon = new Image()
            {
                WidthRequest = 24,
                HeightRequest = 24,
                Margin = new Thickness(0, 0, RIGHT_MARGIN, 0),
                Source = (FileImageSource)"select_off_m.png"
            };
            // X and Y of 1 and 0.5 are proportional, so the icon sits against the right edge and
            // is centred vertically. Its width is absolute: 24 + 16 = 40, which includes the right
            // margin, so the 24-wide image ends 16 units short of the edge.
            AbsoluteLayout.SetLayoutBounds(icon, new Rectangle(1, 0.5, icon.WidthRequest + icon.Margin.Right, ICON_SIZE));
            AbsoluteLayout.SetLayoutFlags(icon, AbsoluteLayoutFlags.PositionProportional);

            caption = new Label
            {
                FontSize = 16,
                Margin = new Thickness(RIGHT_MARGIN, 0, (icon.WidthRequest + icon.Margin.Right) + 10, 0),
                TextColor = ColorHelper.Theme("TextDark"),
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // With only the size proportional, the caption fills the whole row, and its centred
            // text alignment keeps it vertically centred when there is no description.
            AbsoluteLayout.SetLayoutBounds(caption, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(caption, AbsoluteLayoutFlags.SizeProportional);

            description = new Label
            {
                FontSize = 13,
                Margin = new Thickness(RIGHT_MARGIN, 0, (icon.WidthRequest + icon.Margin.Right) + 10, 14),
                TextColor = ColorHelper.Theme("TextLight"),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = false
            };
            // Anchored to the bottom at full width with automatic height. The 14-unit bottom
            // margin lifts it off the row's bottom edge.
            AbsoluteLayout.SetLayoutBounds(description, new Rectangle(0, 1, 1, AutoSize));
            AbsoluteLayout.SetLayoutFlags(description, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            Children.Add(icon);
            Children.Add(caption);
            Children.Add(description);
        }

        #endregion
        #region Properties

        public string SelectedValue
        {
            get => (string)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        #endregion
        #region Private methods

        /// <summary>
        /// When a description is present, the caption changes from a full-height, centred block to
        /// a fixed band with y 10 and height 30, so the description can sit underneath it. Nothing
        /// in this method switches back to the centred layout.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is SuggestSearch suggestSearch)
            {
                caption.Text = suggestSearch.Label;
                if (!string.IsNullOrEmpty(suggestSearch.Description))
                {
                    description.Text = suggestSearch.Description;
                    description.IsVisible = true;
                    AbsoluteLayout.SetLayoutBounds(caption, new Rectangle(0, 10, 1, 30));
                    AbsoluteLayout.SetLayoutFlags(caption, AbsoluteLayoutFlags.WidthProportional);
                }
                // SelectedValue may have been set before this context arrived, when
                // OnSelectedValueChanged had no SuggestSearch to compare against, so the icon is
                // synced here.
                OnSelectedValueChanged(SelectedValue);
            }
        }

        private void OnSelectedValueChanged(string selectedValue)
        {
            if (BindingContext is SuggestSearch suggestSearch)
            {
                // This is plain string equality, so two null values count as a match. If the
                // context is not a SuggestSearch, the icon is left unchanged.
                if (suggestSearch.Value == selectedValue)
                    icon.Source = (FileImageSource)"select_on_m.png";
                else
                    icon.Source = (FileImageSource)"select_off_m.png";
            }
        }        

        #endregion
        #region Bindable properties

        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(
            propertyName: "SelectedValue ",
            returnType: typeof(string),
            declaringType: typeof(MyCollectionOptionItemView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnSelectedValuePropertyChanged);

        /// <summary>
        /// Routes the static property-changed callback to the instance. A non-string value arrives
        /// as null.
        /// </summary>
        private static void OnSelectedValuePropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((MyCollectionOptionItemView)bindable).OnSelectedValueChanged(newValue as string);

        #endregion
        #region Controls

        private readonly Image icon;
        private readonly Label caption;
        private readonly Label description;

        #endregion
    }
}
