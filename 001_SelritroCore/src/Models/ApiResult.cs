/*
 * Adds a success flag and a typed data payload to ApiError's two error strings.
 */
namespace Selritro.Core.Models
{
    public class ApiResult<T> : ApiError
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "data")]
        public T Data { get; set; }
    }
}
