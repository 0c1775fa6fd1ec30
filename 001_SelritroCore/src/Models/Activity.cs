/*
 * Reads one feed activity from JSON and turns it into a localized sentence. The switch in
 * Title(bool, bool) keys on TypeID and picks a singular or plural resource string by ComicCount.
 * For read-comics activities it also decodes GroupId into a date and phrases it relative to the
 * current UTC month and year. Properties that raise change notifications through BindableObject
 * can be updated in place for bound views; the plain auto-properties do not notify.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    /// The activity types are described by each type constant
    ///  0: Added comics
    ///  1: Wanted comics
    ///  2: Gallery added
    ///  4: Created a new list
    ///  5: Wanted a collection
    ///  6: Read comics
    /// </summary>
    public class Activity : BindableObject
    {
        #region Properties

        /// <summary>
        /// Backing field for TypeID. The constructor sets it to -1, so an activity whose JSON lacks
        /// typeId falls to the default branch of Title and yields an empty string.
        /// </summary>
        private int typeID;
        [JsonProperty(PropertyName = "typeId")]
        public int TypeID
        {
            get { return typeID; }
            set { typeID = value; RaisePropertyChanged(nameof(TypeID)); }
        }

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        private UserData user;
        [JsonProperty(PropertyName = "user")]
        public UserData User
        {
            get { return user; }
            set { user = value; RaisePropertyChanged(nameof(User)); }
        }

        private double date;
        [JsonProperty(PropertyName = "date")]
        public double Date
        {
            get { return date; }
            set { date = value; RaisePropertyChanged(nameof(Date)); }
        }

        [JsonProperty(PropertyName = "content")]
        public List<CollectionItem> Content { get; set; }

        [JsonProperty(PropertyName = "comments")]
        public List<Comment> Comments { get; set; }

        [JsonProperty(PropertyName = "commentsCount")]
        public int CommentsCount { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        private bool morePages;
        [JsonProperty(PropertyName = "morePages")]
        public bool MorePages
        {
            get { return morePages; }
            set { morePages = value; RaisePropertyChanged(nameof(MorePages)); }
        }

        /// <summary>
        /// Nullable. When it is null, every ComicCount &gt; 1 test in Title is false, so the
        /// singular string is chosen.
        /// </summary>
        private int? comicCount;
        [JsonProperty(PropertyName = "comicCount")]
        public int? ComicCount
        {
            get { return comicCount; }
            set { comicCount = value; RaisePropertyChanged(nameof(ComicCount)); }
        }

        /// <summary>
        /// Read only by the type 6 branch of Title, which passes GroupId.Value to
        /// CommonFunctions.FromDate; a null value there throws InvalidOperationException.
        /// </summary>
        [JsonProperty(PropertyName = "groupId")]
        public int? GroupId { get; set; }

        /// <summary>
        /// Not mapped to JSON, so it keeps this default unless the client assigns another position.
        /// </summary>
        private CommonEnums.ActivityPosition position = CommonEnums.ActivityPosition.Middle;
        public CommonEnums.ActivityPosition Position
        {
            get { return position; }
            set { position = value; RaisePropertyChanged(nameof(Position)); }
        }

        #endregion

        #region Constructors

        public Activity()
        {
            typeID = -1;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Generate a complete action string for this activity
        /// </summary>
        public string Title()
        {
            // Uses the resource strings as they are, without capitalizing and without forcing the
            // year for read activities.
            return Title(false, false);
        }

        /// <summary>
        /// Generate a complete action string for this activity
        /// </summary>
        /// <param name="capitalizeSentence">If true, the first letter of the returned title is upper-cased</param>
        /// <param name="forceFullDate">Even if the action was realized in the current year include his year</param>
        /// <returns>Activity title</returns>
        public string Title(bool capitalizeSentence, bool forceFullDate)
        {
            string ret = string.Empty;
            // Types 0, 1 and 5 pick either a plural format with the count or a fixed singular
            // string. Types 4 and 2 ignore the count. Any other value, including the -1 default,
            // leaves ret empty.
            switch (TypeID)
            {
                case 0:
                    // Plural only for counts of 2 or more; a count of 1, 0 or null gives the
                    // singular string.
                    ret = (ComicCount > 1)? string.Format(Strings.Strings.ActivityAddedComics, ComicCount) : Strings.Strings.ActivityAddedComicSingle;
                    break;
                case 6:
                    // GroupId is decoded into a date, and its year and month decide which of the
                    // branches below is taken.
                    var date = CommonFunctions.FromDate(GroupId.Value);
                    // Example with the current month being May: a date in May of this year gives
                    // the this-month string, March of this year gives the month name via
                    // ToMonthLong, and any other year gives month and year via ToMonthYearLong.
                    if (date.Year == System.DateTime.UtcNow.Year)
                    {
                        // forceFullDate only matters within the current year, since other years
                        // already get the month-and-year form.
                        if (forceFullDate)
                        {
                            var fullMonth = DateHelper.ToMonthYearLong(date);
                            ret = (ComicCount > 1) ? string.Format(Strings.Strings.ActivityReadComicsTimed, ComicCount, fullMonth) : string.Format(Strings.Strings.ActivityReadComicTimedSingle, fullMonth);
                        }
                        else if (date.Month == System.DateTime.UtcNow.Month)
                        {
                            ret = (ComicCount > 1) ? string.Format(Strings.Strings.ActivityReadComicsThisMonth, ComicCount) : Strings.Strings.ActivityReadComicThisMonthSingle;
                        }
                        else
                        {
                            var month = DateHelper.ToMonthLong(date);
                            ret = (ComicCount > 1) ? string.Format(Strings.Strings.ActivityReadComicsTimed, ComicCount, month) : string.Format(Strings.Strings.ActivityReadComicTimedSingle, month);
                        }
                    }
                    else
                    {
                        var fullMonth = DateHelper.ToMonthYearLong(date);
                        ret = (ComicCount > 1) ? string.Format(Strings.Strings.ActivityReadComicsTimed, ComicCount, fullMonth) : string.Format(Strings.Strings.ActivityReadComicTimedSingle, fullMonth);
                    }
                    break;
                case 1:
                    ret = (ComicCount > 1) ? string.Format(Strings.Strings.ActivityWantedComic, ComicCount) : Strings.Strings.ActivityWantedComicSingle;
                    break;
                case 5:
                    ret = (ComicCount > 1) ? string.Format(Strings.Strings.ActivityWantedCollection, ComicCount) : Strings.Strings.ActivityWantedCollectionSingle;
                    break;
                case 4:
                    ret = Strings.Strings.ActivityCreatedList;
                    break;
                case 2:
                    ret = Strings.Strings.ActivityGalleryAdded;
                    break;
                default:
                    break;
            }

            // Capitalization is applied last, after the whole sentence is chosen, so it affects
            // whichever resource string begins the text.
            return (capitalizeSentence) ? ret.FirstLetterToUpperCase() : ret;
        }

        #endregion
    }
}
