using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// One row of the language picker: the language name at the left and a check mark at the
    /// right. The bound LanguageListItem drives both; only the selected language shows the check.
    /// </summary>
    public class LanguageListItemView : Grid
    {
        #region Fields

        private readonly Label name;
        private readonly Image check;

        #endregion

        #region Constructor

        public LanguageListItemView()
        {
            name = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                VerticalOptions = LayoutOptions.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            name.SetBinding(Label.TextProperty, nameof(LanguageListItem.Name));

            check = new Image
            {
                Source = "check.png",
                WidthRequest = 18,
                HeightRequest = 18,
                VerticalOptions = LayoutOptions.Center
            };
            check.SetBinding(IsVisibleProperty, nameof(LanguageListItem.IsSelected));

            Padding = new Thickness(16, 0);
            ColumnSpacing = 10;
            BackgroundColor = Color.Transparent;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Children.Add(name, 0, 0);
            Children.Add(check, 1, 0);
        }

        #endregion
    }
}
