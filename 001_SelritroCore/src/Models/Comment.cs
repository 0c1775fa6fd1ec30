/*
 * Extends CommentBase, which carries the text, with the comment id, the author's id, name and
 * avatar, and a numeric creation time. All values come from JSON keys.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class Comment : CommentBase
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "userId")]
        public int UserId { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "userAvatar")]
        public string UserAvatar { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public double CreatedAt { get; set; }

        public Comment()
        {
        }
    }
}
