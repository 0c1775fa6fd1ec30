/*
 * Deserialized place where the user keeps comics, identified by its id and name.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     My place where all the comic's are.
    /// </summary>
    public class MyPlace
    {
        #region Model Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        #endregion
        /// <summary>
        /// A shallow copy is enough here: Id is a value and Name an immutable string, so the copy
        /// shares nothing that can change.
        /// </summary>
        public MyPlace Clone()
        {
            return (MyPlace)MemberwiseClone();
        }
    }
}
