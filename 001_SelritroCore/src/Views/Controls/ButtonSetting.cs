/*
 * Holds a button's name, icon and text as bindable string properties, so each value can come from
 * XAML or a binding and its changes are reported through the BindableObject property system.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ButtonSetting : BindableObject
    {
        /// <summary>
        /// None of the three properties is given a default value, so each reads as null until it is
        /// set.
        /// </summary>
        public static BindableProperty NameProperty = BindableProperty.Create("Name", typeof(string), typeof(ButtonSetting));
        public static BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string), typeof(ButtonSetting));
        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonSetting));

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
