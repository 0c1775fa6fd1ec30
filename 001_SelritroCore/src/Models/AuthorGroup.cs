/*
 * An observable collection of Author items that also carries a group name.
 */
using System.Collections.ObjectModel;

namespace Selritro.Core.Models
{
    public class AuthorGroup : ObservableCollection<Author>
    {
        #region Properties

        public string GroupName { get; set; }

        #endregion
    }
}
