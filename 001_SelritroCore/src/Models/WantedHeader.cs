/*
 * Bindable id and nickname. Only Id raises change notification, and its backing field is also
 * publicly writable, which bypasses that notification.
 */
using Newtonsoft.Json;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class WantedHeader : BindableObject
    {
        public int id;
        public int Id 
        {
            get => id;
            set
            {
                id = value; 
                RaisePropertyChanged(nameof(Id));
            }
        }
        public string NickName { get; set; }
    }
}
