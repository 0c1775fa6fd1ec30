using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Identity box suggestion edition and box items to replace or remove
    /// </summary>
    public class MyBoxEdition
    {
        #region Model Properties

        public int Id { get; set; }

        /// <summary>
        /// Neither property has a JsonProperty attribute, so under Newtonsoft.Json's default
        /// settings both map by their own names.
        /// </summary>
        public IList<BoxItem> IssuesInBox { get; set; }

        #endregion
    }
}
