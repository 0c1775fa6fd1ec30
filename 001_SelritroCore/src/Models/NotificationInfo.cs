/*
 * Notification fields with no JSON attributes. Json.NET, if used on this type, would map them by
 * their property names unchanged.
 */
namespace Selritro.Core.Models
{
    public class NotificationInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string LargeMessage { get; set; }
        public string Image { get; set; }
        public bool ShowBigImage { get; set; }
        public int GroupId { get; set; }
        public bool ReplaceGroup { get; set; }
        public string ChannelId { get; set; }
        public int TargetType { get; set; }
        public string TargetId { get; set; }
    }
}
