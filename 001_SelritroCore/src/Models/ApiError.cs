/*
 * Holds the two strings read from the JSON keys error and error_description; ApiResult<T> inherits
 * them.
 */
namespace Selritro.Core.Models
{
    public class ApiError
    {
        #region Properties

        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "error_description")]
        public string ErrorDescription { get; set; }

        #endregion
    }
}
