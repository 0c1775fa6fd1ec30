using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Box data to show in box progress page.
    /// </summary>
    public class MyBoxInProgress : MyBox
    {
        #region Model Properties

        /// <summary>
        /// Adds the myEditions payload to what MyBox already holds.
        /// </summary>
        [JsonProperty(PropertyName = "myEditions")]
        public IEnumerable<BoxEdition> MyEditions { get; set; }

        #endregion
    }
}
