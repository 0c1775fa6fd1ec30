using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;

namespace Selritro.Core.Views
{
    public partial class ComicDetailView : ContentPageBase<ComicDetailViewModel>
    {
    }
}
