/*
 * List cell for a user list: a cover image at the left and, to its right, a title of up to two
 * lines above a row holding a lock icon and a type label. On each binding-context change to a
 * UserList it refills the cover, the title and the lock visibility. It reconfigures the type label
 * only when the list type differs from the one last shown, which is tracked in previousType.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class UserListViewCell : ViewCell
    {
        Image cover;
        Label title;
        Image isPrivate;
        Label type;
        StackLayout infoContainer;
        StackLayout typeContainer;
        AbsoluteLayout mainContainer;

        /// <summary>
        /// This holds the type applied on the previous bind. OnBindingContextChanged compares
        /// against it so a reused cell skips resetting an unchanged type label.
        /// </summary>
        CommonEnums.ListType previousType;

        public UserListViewCell()
        {
            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };

            // The cover sits 16 units from the left, vertically centered, at a fixed 60 by 90 size
            // inside the 106-tall row.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(16, 0.5, 60, 90));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                FontSize = 18,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(0, 7, 16, 0),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // On iOS the title is bold and on Android it uses a medium font family. Other
            // platforms keep the plain style.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    title.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    title.FontFamily = "sans-serif-medium";
                    break;
            }

            title.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });

            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            isPrivate = new Image
            {
                Source = "locked.png"
            };

            type = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };

            // A hidden lock icon takes no space in this horizontal stack, so the type label then
            // moves to its left edge.
            typeContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 38,
                Spacing = 16,
                VerticalOptions = LayoutOptions.End
            };

            typeContainer.Children.Add(isPrivate);
            typeContainer.Children.Add(type);

            // The left margin of 96 is the cover's offset of 16, plus its width of 60, plus a 20
            // gap, which keeps the text beside the cover.
            infoContainer = new StackLayout
            {
                Margin = new Thickness(96, 0, 16, 0),
                Spacing = 4
            };

            infoContainer.Children.Add(title);
            infoContainer.Children.Add(typeContainer);

            mainContainer = new AbsoluteLayout
            {
                HeightRequest = 106
            };

            mainContainer.Children.Add(cover);
            mainContainer.Children.Add(infoContainer);

            View = mainContainer;
        }

        protected override void OnBindingContextChanged()
        {
            var userList = BindingContext as Models.UserList;
            if (userList != null) {
                cover.Source = null;
                // Setting Source to null first drops the previous list's cover. ImageHelper then
                // builds the small-size image from the cover path and the Pegi value.
                cover.Source = ImageHelper.ToAbsoluteImage(userList.Cover, CommonEnums.ImageType.Small, userList.Pegi);
                title.Text = userList.Title;
                isPrivate.IsVisible = userList.IsPrivate;

                // Type is an int on the model and is compared with the enum's int value. When they
                // are equal, the label keeps its current text, color and visibility.
                if ((int)previousType != userList.Type)
                {
                    switch ((CommonEnums.ListType)userList.Type)
                    {
                        case CommonEnums.ListType.Crossover:
                            if (!type.IsVisible) type.IsVisible = true;
                            type.Text = Strings.Strings.Crossover;
                            type.TextColor = (Color)Application.Current.Resources["ListTypeCrossover"];
                            break;
                        case CommonEnums.ListType.ReadingGuide:
                            if (!type.IsVisible) type.IsVisible = true;
                            type.Text = Strings.Strings.ReadingGuide;
                            type.TextColor = (Color)Application.Current.Resources["ListTypeReadingGuide"];
                            break;
                        // Any type other than Crossover and ReadingGuide hides the label. The
                        // IsVisible checks skip setting the label to the value it already has.
                        default:
                            if (type.IsVisible) type.IsVisible = false;
                            break;
                    }
                }
                previousType = (CommonEnums.ListType)userList.Type;
            }
        }
    }
}
