/*
 * Declares a view model raising property-change notifications, with a Title and binding-context
 * cleanup.
 */
using System.ComponentModel;

namespace Selritro.Core.ViewModel.Base
{
    public interface IViewModel: INotifyPropertyChanged
    {
        string Title { get; set; }
        void ClearBindingContext();
    }
}
