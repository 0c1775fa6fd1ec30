/*
 * Holds one sample comic of a list, with its cover and age rating, and works out which cover image
 * may be shown.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     List sample comic with a small availability cover to show in a list.
    /// </summary>
    public class ListSampleComic : BindableObject
    {
        #region Model Properties

        [JsonProperty(PropertyName = "cover")]
        public string Cover { get; set; }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }

        #endregion

        #region Helpers

        [JsonIgnore]
        public string SafeCover
        {
            get
            {
                // A null or empty Cover is returned unchanged below; otherwise a Pegi at or above
                // CommonSettings.SensitivePegi swaps in the shared sensitive cover.
                if (!string.IsNullOrEmpty(Cover))
                {
                    return Pegi >= (int)CommonSettings.SensitivePegi ? CommonSettings.SensitiveCover : Cover;
                }

                return Cover;
            }
        }

        #endregion
    }
}
