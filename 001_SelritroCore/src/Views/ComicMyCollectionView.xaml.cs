using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComicMyCollectionView {
    }
}
