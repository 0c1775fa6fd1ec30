/*
 * Draws one tappable search-filter row in an AbsoluteLayout: an on/off icon, a label that turns
 * bold when selected, a right-aligned count and a bottom separator. The row's BindingContext is
 * expected to be a SearchFilter. Its Label and Count fill the texts when the context changes. Its
 * IsSelected is bound onto Selected, whose change callback swaps the icon and the font weight. A
 * tap hands the bound SearchFilter to FilterSelectedCommand; the cell never sets IsSelected
 * itself, it only reflects it.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SearchFilterCell : AbsoluteLayout
    {
        /// <summary>
        /// The callback runs only when the value actually changes, and the default of false matches
        /// the filter_off icon set at construction.
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create("Selected", typeof(bool), typeof(SearchFilterCell), false,
                BindingMode.TwoWay, propertyChanged: OnSelectedPropertyChanged);

        public static readonly BindableProperty FilterSelectedCommandProperty =
            BindableProperty.Create("FilterSelectedCommand", typeof(ICommand), typeof(SearchFilterCell), null,
                BindingMode.TwoWay);

        private Image icon;
        private Label filterText;
        private Label filterCount;
        private BoxView line;

        public SearchFilterCell()
        {
            // The binding reads the cell's own BindingContext, so each new SearchFilter pushes its
            // IsSelected into Selected and, when that differs, on to OnSelectedPropertyChanged.
            this.SetBinding(SelectedProperty, "IsSelected");

            var tapGestureRecognizer = new TapGestureRecognizer();
            // A tap does nothing when the context is not a SearchFilter or no command is set.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                var filter = BindingContext as SearchFilter;
                if (filter != null)
                {
                    FilterSelectedCommand?.Execute(filter);
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);

            icon = new Image()
            {
                Source = ImageSource.FromFile("filter_off.png")
            };
            // The 18x18 icon sits 16 units from the left, and a proportional Y of 0.5 centres it
            // vertically.
            AbsoluteLayout.SetLayoutBounds(icon, new Rectangle(16, 0.5, 18, 18));
            AbsoluteLayout.SetLayoutFlags(icon, AbsoluteLayoutFlags.YProportional);

            filterText = new Label()
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(50, 20),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The text starts at x 0, but its horizontal margin of 50 clears the icon (16 + 18).
            // The vertical margin of 20 gives the row its height.
            AbsoluteLayout.SetLayoutBounds(filterText, new Rectangle(0, 0.5, AutoSize, AutoSize));
            AbsoluteLayout.SetLayoutFlags(filterText, AbsoluteLayoutFlags.YProportional);

            filterCount = new Label()
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["FilterCount"],
                Margin = new Thickness(0, 0, 18, 0),
            };
            // A proportional X of 1 pins the count to the right edge, and its right margin keeps
            // it 18 units in from that edge.
            AbsoluteLayout.SetLayoutBounds(filterCount, new Rectangle(1, 0.5, AutoSize, AutoSize));
            AbsoluteLayout.SetLayoutFlags(filterCount, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.XProportional);

            line = new BoxView()
            {
                BackgroundColor = (Color)Application.Current.Resources["Separator"]
            };
            // A one-unit-high line sits at the bottom (Y of 1) and spans the full width
            // (proportional width of 1).
            AbsoluteLayout.SetLayoutBounds(line, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(line, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            BackgroundColor = Color.Transparent;
            Children.Add(icon);
            Children.Add(filterText);
            Children.Add(filterCount);
            Children.Add(line);
        }

        public ICommand FilterSelectedCommand
        {
            get { return (ICommand)GetValue(FilterSelectedCommandProperty); }
            set { SetValue(FilterSelectedCommandProperty, value); }
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var filter = BindingContext as SearchFilter;
            if (filter != null)
            {
                filterText.Text = filter.Label;
                // A count of zero or below shows no number at all rather than "0".
                if (filter.Count > 0)
                {
                    filterCount.Text = filter.Count.ToString();
                }
                else
                {
                    filterCount.Text = string.Empty;
                }
            }
        }

        private void UpdateSelectedItem()
        {
            var filter = BindingContext as SearchFilter;
            if (filter != null)
            {
                // The bold font doubles as a record of the current look, so the icon is reloaded
                // only on a real switch. For example, IsSelected true with bold already set
                // changes nothing.
                if (filter.IsSelected && filterText.FontAttributes != FontAttributes.Bold)
                {
                    icon.Source = ImageSource.FromFile("filter_on.png");
                    filterText.FontAttributes = FontAttributes.Bold;
                }
                else if (!filter.IsSelected && filterText.FontAttributes == FontAttributes.Bold)
                {
                    icon.Source = ImageSource.FromFile("filter_off.png");
                    filterText.FontAttributes = FontAttributes.None;
                }
            }
        }

        /// <summary>
        /// The cast holds because the property is registered with SearchFilterCell as its owner
        /// type.
        /// </summary>
        private static void OnSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SearchFilterCell cell = (SearchFilterCell)bindable;
            cell.UpdateSelectedItem();
        }

        private void OnFilterTapped(object s, EventArgs e)
        {
            var filter = BindingContext as SearchFilter;
            if (filter != null)
            {
                FilterSelectedCommand?.Execute(filter);
            }
        }
    }
}
