/*
 * Holds a bindable summary for rating one comic: id, series title, issue number, cover and the
 * user's status. It can be built from a ComicDetail or from a ReadingListComic; both constructors
 * assign through the setters, so the values notify. The issue number drives a derived "#" label,
 * and its setter notifies that label as well. ComicId is the only plain property.
 */
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class ComicRating : BindableObject
    {
        public int ComicId { get; set; }

        private string seriesTitle;
        public string SeriesTitle
        {
            get { return seriesTitle; }
            set
            {
                seriesTitle = value;
                RaisePropertyChanged("SeriesTitle");
            }
        }

        private string issueNumber;
        public string IssueNumber
        {
            get { return issueNumber; }
            set
            {
                issueNumber = value;
                RaisePropertyChanged("IssueNumber");
                // IssueNumberFormatted has no setter of its own, so it is notified here, where the
                // value it depends on changes.
                RaisePropertyChanged("IssueNumberFormatted");
            }
        }

        public string IssueNumberFormatted
        {
            // Always begins with "#": "12" gives "#12", and a null or empty issue gives just "#",
            // because concatenating null yields nothing.
            get => "#" + issueNumber;
        }

        private string cover;
        public string Cover
        {
            get { return cover; }
            set
            {
                cover = value;
                RaisePropertyChanged("Cover");
            }
        }

        private ComicUserStatus userStatus;
        public ComicUserStatus UserStatus
        {
            get { return userStatus; }
            set
            {
                userStatus = value;
                RaisePropertyChanged("UserStatus");
            }
        }

        public ComicRating()
        {
        }

        /// <summary>
        /// Maps SeriesName to SeriesTitle and Image to Cover. The issue number is copied as is, so
        /// an empty string stays empty.
        /// </summary>
        public ComicRating(ComicDetail comic, ComicUserStatus status)
        {
            this.ComicId = comic.Id;
            this.SeriesTitle = comic.SeriesName;
            this.IssueNumber = comic.IssueNumber;
            this.Cover = comic.Image;
            this.UserStatus = status;
        }

        public ComicRating(ReadingListComic comic, ComicUserStatus status)
        {
            this.ComicId = comic.IdComic;
            this.SeriesTitle = comic.Title;
            // An empty issue number from the reading list is turned into null. Both null and empty
            // then read back as a null IssueNumber.
            if (!string.IsNullOrEmpty(comic.IssueNumber))
            {
                this.IssueNumber = comic.IssueNumber;
            }
            else {
                this.IssueNumber = null;
            }
            this.Cover = comic.Image;
            this.UserStatus = status;
        }
    }
}
