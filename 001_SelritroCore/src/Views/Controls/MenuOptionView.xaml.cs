/*
 * Describes one menu entry: Name and IsVisible are bindable and default to an empty string and
 * true, while Icon and Caption are plain properties that raise no change notification when set.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class MenuOption : BindableObject
    {
        public static BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(MenuOption), string.Empty);
        /// <summary>
        /// This reads the constant declared on the next line; a const is fixed at compile time, so
        /// the order of these fields does not matter.
        /// </summary>
        public static BindableProperty IsVisibleProperty = BindableProperty.Create(IsVisiblePropertyName, typeof(bool), typeof(MenuOption), true);
        public const string IsVisiblePropertyName = "IsVisible";

        public string Icon { get; set; }
        public string Caption { get; set; }

        public string Name
        {
            get { return ((string)GetValue(NameProperty)); }
            set { SetValue(NameProperty, value); }
        }

        public bool IsVisible
        {
            get { return ((bool)GetValue(IsVisibleProperty)); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }
}
