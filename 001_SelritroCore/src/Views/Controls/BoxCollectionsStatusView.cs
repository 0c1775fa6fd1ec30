/*
 * Shows a bar whose caption is rebuilt from two bindable properties, next to a fixed "manage"
 * label. BoxStatus and CollectionCount both route their changes to SetCaption, which rewrites only
 * the caption label's text. A tap anywhere on the grid runs the bound Command with a null
 * parameter.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Header bar of the box screens: how many collections the box holds (active ones, or the
    /// stopped ones of an empty box) and a "Manage your box" link that runs Command.
    /// </summary>
    public class BoxCollectionsStatusView : Grid
    {
        #region Fields

        private Label caption;
        private Label manage;

        #endregion

        #region BindableProperty

        /// <summary>
        /// Property-changed callbacks fire only when the value actually changes, so the default
        /// Active value never triggers OnCaptionChanged on its own.
        /// </summary>
        public static readonly BindableProperty BoxStatusProperty = BindableProperty.Create(nameof(BoxStatus), typeof(CommonEnums.GlobalBoxStatus), typeof(BoxCollectionsStatusView), CommonEnums.GlobalBoxStatus.Active, propertyChanged: OnCaptionChanged);

        public static readonly BindableProperty CollectionCountProperty = BindableProperty.Create(nameof(CollectionCount), typeof(int), typeof(BoxCollectionsStatusView), 0, propertyChanged: OnCaptionChanged);

        /// <summary>
        /// No callback is needed because the tap lambda reads Command when the tap happens, so a
        /// command bound after construction is still used.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(BoxCollectionsStatusView));

        #endregion

        #region Properties

        public CommonEnums.GlobalBoxStatus BoxStatus
        {
            get => (CommonEnums.GlobalBoxStatus)GetValue(BoxStatusProperty);
            set => SetValue(BoxStatusProperty, value);
        }

        public int CollectionCount
        {
            get => (int)GetValue(CollectionCountProperty);
            set => SetValue(CollectionCountProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        #endregion

        #region Constructor

        public BoxCollectionsStatusView()
        {
            BackgroundColor = (Color)Application.Current.Resources["BoxHighlightedBackground"];
            Padding = new Thickness(16, 0);
            HeightRequest = 50;
            ColumnSpacing = 8;
            // The star column gives the caption all the width that the auto-sized manage label
            // leaves free.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            caption = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Title"],
                VerticalOptions = LayoutOptions.Center
            };
            Children.Add(caption, 0, 0);

            manage = new Label
            {
                FontSize = 14,
                Text = Strings.Strings.ManageYourBox,
                TextColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                VerticalOptions = LayoutOptions.Center
            };
            Children.Add(manage, 1, 0);

            // The whole bar is the link, as a tap anywhere on it opens the box settings.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Command?.Execute(null)) });

            // Without this call, the caption stays blank until BoxStatus or CollectionCount
            // changes. With the defaults (Active, 0) it shows 0 followed by the plural word.
            SetCaption();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both caption properties share this callback, and it always rebuilds the whole caption
        /// from their current values.
        /// </summary>
        private static void OnCaptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BoxCollectionsStatusView)bindable).SetCaption();
        }

        /// <summary>
        /// An empty box counts its stopped collections; any other box its active ones, with the
        /// singular word for exactly one.
        /// </summary>
        private void SetCaption()
        {
            if (BoxStatus == CommonEnums.GlobalBoxStatus.Empty)
            {
                // An empty box never uses the singular form, so a count of 1 still reads as the
                // stopped label, a colon and then 1.
                caption.Text = $"{Strings.Strings.CollectionsStopped}: {CollectionCount}";
            }
            else
            {
                // For example, a count of 1 gives 1 and the lowercased singular word, while 0 or 5
                // give the number and the lowercased plural word.
                caption.Text = CollectionCount == 1
                    ? $"1 {Strings.Strings.Collection.ToLowerInvariant()}"
                    : $"{CollectionCount} {Strings.Strings.Collections.ToLowerInvariant()}";
            }
        }

        #endregion
    }
}
