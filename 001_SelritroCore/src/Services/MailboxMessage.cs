/*
 * Holds string message keys for refreshes and state changes such as reading lists, list comics,
 * user data, My Box and read comics. Each value equals its constant's name. As const fields, the
 * values are copied into compiled callers, so changing one needs those callers rebuilt.
 */
namespace Selritro.Core.Services
{
    public static class MailboxMessage
    {
        public const string REFRESH_READING_LIST = "REFRESH_READING_LIST";
        public const string OPEN_URL = "OPEN_URL";
        public const string REFRESH_LIST_INFO = "REFRESH_LIST_INFO";
        public const string REFRESH_LIST_COMICS = "REFRESH_LIST_COMICS";
        public const string ANSWERED_FOLLOW_REQUESTS = "ANSWERED_FOLLOW_REQUESTS";
        public const string COMIC_READ = "COMIC_READ";
        public const string ADDED_COMICS_TO_READING_LIST_TEMPORARY = "ADDED_COMICS_TO_READING_LIST_TEMPORARY";
        public const string REFRESH_DISCOVER_READING_LIST_TEMPORARY = "REFRESH_DISCOVER_READING_LIST_TEMPORARY";
        public const string UPDATED_USER_DATA = "UPDATED_USER_DATA";
        public const string REFRESH_MY_BOX = "REFRESH_MY_BOX";
        public const string MARK_READ_DISCOVER_COMIC = "MARK_READ_DISCOVER_COMIC";
    }
}
