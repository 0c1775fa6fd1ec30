using Newtonsoft.Json;
using Selritro.Core.Models.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Category model with its comic lists inside.
    /// </summary>
    public class ListCategory : Category
    {
        #region Model Properties

        /// <summary>
        /// Read from the "lists" key; the category fields themselves come from Category.
        /// </summary>
        [JsonProperty(PropertyName = "lists")]
        public IEnumerableWithCount<ListBase> Lists { get; set; }

        #endregion
    }
}
