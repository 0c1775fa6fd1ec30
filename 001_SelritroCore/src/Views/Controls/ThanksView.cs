/*
 * A Grid overlay that shows a title, caption and image, exposes a bindable done command, and fades
 * in or out; only the command is bindable, while the text and image properties write straight to
 * named XAML elements.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Common;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThanksView : Grid
    {
        public static BindableProperty DoneCommandProperty = BindableProperty.Create(
            "DoneCommand",
            typeof(ICommand),
            typeof(ThanksView),
            null,
            BindingMode.OneWay
        );

        public string Title
        {
            get => title.Text;
            set => title.Text = value;
        }

        public string Caption
        {
            get => caption.Text;
            set => caption.Text = value;
        }

        public string Image
        {
            get => image.Source.ToString();
            // The string is converted implicitly to an ImageSource when assigned.
            set => image.Source = value;
        }

        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set => SetValue(DoneCommandProperty, value);
        }

        public ThanksView()
        {
            InitializeComponent();
            // Makes the view its own binding context, so bindings in its markup resolve against
            // these properties.
            BindingContext = this;
            // Sizes the first row to the shared navigation bar height.
            RowDefinitions[0].Height = new GridLength(CommonSettings.NavigationBarHeight);
        }

        public async Task Show()
        {
            // Resetting opacity before showing keeps the view from flashing fully opaque ahead of
            // the 100 ms fade-in.
            Opacity = 0;
            IsVisible = true;
            await this.FadeTo(1, 100);
        }

        public async Task Hide()
        {
            await this.FadeTo(0, 100);
            // Hidden only after the fade completes, so the fade-out stays visible.
            IsVisible = false;
        }
    }
}
