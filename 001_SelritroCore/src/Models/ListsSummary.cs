/*
 * Deserialized lists summary: Categories holds plain categories, while each Content entry is a
 * ListCategory that also carries its lists. Neither property raises change notifications.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     User authenticated lists summary.
    /// </summary>
    public class ListsSummary : BindableObject
    {
        #region Model Properties

        [JsonProperty(PropertyName = "categories")]
        public List<Category> Categories { get; set; }

        [JsonProperty(PropertyName = "content")]
        public List<ListCategory> Content { get; set; }

        #endregion
    }
}
