/*
 * Prefixes "#" to a non-empty issue number, so "12" becomes "#12"; null or empty input is returned
 * unchanged.
 */
namespace Selritro.Core.Helpers
{
    public static class ComicHelper
    {
        public static string FormatIssueNumber(string issueNumber)
        {
            if (!string.IsNullOrEmpty(issueNumber))
            {
                return "#" + issueNumber;
            }
            return issueNumber;
        }
    }
}
