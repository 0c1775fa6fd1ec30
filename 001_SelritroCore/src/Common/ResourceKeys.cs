namespace Selritro.Core.Common
{
    /// <summary>
    /// Keys of the colour resources declared in App.xaml, for views built in code that read them
    /// from Application.Current.Resources.
    /// </summary>
    public static class ResourceKeys
    {
        public const string CoverBackGrey = "CoverBackGrey";
        public const string CoverTitleGrey = "CoverTitleGrey";
        public const string DefaultTextAlt = "DefaultTextAlt";
        public const string ReadingListIssueNumber = "ReadingListIssueNumber";
        public const string ReadingListIssuePending = "ReadingListIssuePending";
        public const string Subtitle = "Subtitle";
        public const string TextLightGray = "TextLightGray";
        public const string Title = "Title";
    }
}
