/*
 * Holds only the text of a comment; Comment adds the author and time.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class CommentBase
    {
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        public CommentBase()
        {
        }
    }
}
