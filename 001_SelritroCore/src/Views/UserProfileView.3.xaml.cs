using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileView : ContentPageBase<UserProfileViewModel>
    {
        #region Constructor

        public UserProfileView()
        {
            InitializeComponent();
        }
        #endregion

        #region Templates

        private DataTemplate CreateCoverImageTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = (Color)FindStaticResource("CoverBackGrey")
                };
                // The converter gets the string "5" as its parameter; its meaning depends on
                // ImageStringToUrlConverter, so keep it in step with that converter.
                image.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                    converter: (IValueConverter)FindStaticResource("ImageStringToUrlConverter"),
                    converterParameter: "5"));
                return image;
            });
        }

        private DataTemplate CreateProfileListTemplate()
        {
            return new DataTemplate(() =>
            {
                var profileList = new ProfileListView();
                profileList.SetBinding(ProfileListView.ItemTapCommandProperty,
                    new Binding("BindingContext.NavigateToListCommand", source: this));
                return profileList;
            });
        }

        /// <summary>
        /// Page resources are searched before application resources, so a page-level key shadows an
        /// app-level one. Returns null when neither has the key, which makes the casts above throw
        /// for Color.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value;

            return null;
        }
        #endregion
    }
}
