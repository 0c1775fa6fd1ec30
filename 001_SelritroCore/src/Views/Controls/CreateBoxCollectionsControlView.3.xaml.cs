using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    public partial class CreateBoxCollectionsControlView : Grid
    {
        #region Bindable Binding
        /// <summary>
        /// Defaults to zero; the OnEditionsCount callback runs only when a set value differs from
        /// the current one, so setting the same count raises nothing.
        /// </summary>
        public static readonly BindableProperty EditionsCountProperty = BindableProperty.Create(
            nameof(EditionsCount),
            typeof(int),
            typeof(CreateBoxCollectionsControlView),
            default(int),
            propertyChanged: OnEditionsCount
        );
        #endregion
    }
}
