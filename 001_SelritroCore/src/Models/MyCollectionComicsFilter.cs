/*
 * Holds the user's choices for filtering the comics collection and converts each one to and from
 * the string and label forms the UI works with, keyed by MyCollectionFilterType. Each field has a
 * neutral value, null, 0, STATUS_DEFAULT or ORDER_DEFAULT, that means the filter is off, and
 * HasFiltersActive, HasFilterActive and Clear all use the same neutral values.
 * SetValueFromSuggestSearch writes a picked value and reports whether anything changed, and it
 * reads back the text GetValueAsString produces. Clone copies the nested objects too, so a copy
 * can be edited without touching the original.
 */
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models.Enums;
using Selritro.Core.Strings;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     My comics collection filter to search on comic's collection.
    /// </summary>
    public class MyCollectionComicsFilter : IMyCollectionFilter
    {
        /// <summary>
        /// Read status 1 means no read-status filter; GetValueLabel gives it no label and
        /// HasFilterActive treats only other values as active.
        /// </summary>
        public static readonly int STATUS_DEFAULT = 1;
        /// <summary>
        /// Order 0 is the default sort; GetValueLabel shows it, like any unknown value, with the
        /// last-added label.
        /// </summary>
        private static readonly int ORDER_DEFAULT = 0;

        #region Model Properties

        /// <summary>
        /// Always true here, while the editions filter returns false, so callers can tell the two
        /// filter kinds apart through the interface.
        /// </summary>
        public bool IsComicsFilter => true;

        public string Title { get; set; }

        public int Status { get; set; } = STATUS_DEFAULT;

        public int Review { get; set; }

        public int Rate { get; set; }

        public SuggestSearch Publisher { get; set; }

        public SuggestSearch Author { get; set; }

        /// <summary>
        /// Grade index; null means no grade filter, while 0 is a real grade and counts as active.
        /// </summary>
        public int? Conservation { get; set; }

        public MyPlace Place { get; set; }

        public string Notes { get; set; }

        public int Order { get; set; } = ORDER_DEFAULT;

        #endregion

        #region IMyCollectionFilter

        public bool HasFiltersActive()
        {
            // Returns false only when every field sits at its neutral value; a negative Review or
            // Rate also counts as off, matching the greater-than-zero tests in HasFilterActive.
            if (string.IsNullOrEmpty(Title) && Status == STATUS_DEFAULT && Review <= 0 && Rate <= 0 && Publisher == null && Author == null && !Conservation.HasValue && Place == null && string.IsNullOrEmpty(Notes) && Order == ORDER_DEFAULT)
            {
                return false;
            }

            return true;
        }

        public bool HasFilterActive(MyCollectionFilterType filterType)
        {
            // Each case tests one field against its neutral value; filter types this class does
            // not hold, such as EditionStatus, fall through to false.
            switch (filterType)
            {
                case MyCollectionFilterType.Title:
                    return !string.IsNullOrEmpty(Title);
                case MyCollectionFilterType.ReadStatus:
                    return Status != STATUS_DEFAULT;
                case MyCollectionFilterType.Review:
                    return Review > 0;
                case MyCollectionFilterType.Rate:
                    return Rate > 0;
                case MyCollectionFilterType.Publisher:
                    return Publisher != null;
                case MyCollectionFilterType.Author:
                    return Author != null;
                case MyCollectionFilterType.Grade:
                    return Conservation.HasValue;
                case MyCollectionFilterType.Place:
                    return Place != null;
                case MyCollectionFilterType.Notes:
                    return !string.IsNullOrEmpty(Notes);
                case MyCollectionFilterType.OrderBy:
                    return Order != ORDER_DEFAULT;
            }

            return false;
        }

        public object Clone()
        {
            // MemberwiseClone copies value fields and string references, but the three nested
            // objects would still be shared, so each one is replaced with its own Clone.
            var clone = (MyCollectionComicsFilter)MemberwiseClone();

            // Nested values
            if (Author != null)
            {
                clone.Author = Author.Clone();
            }

            if (Publisher != null)
            {
                clone.Publisher = Publisher.Clone();
            }

            if (Place != null)
            {
                clone.Place = Place.Clone();
            }

            return clone;
        }

        public void Clear()
        {
            // Restores exactly the neutral values HasFiltersActive tests, so that method returns
            // false right after Clear.
            Title = null;
            Status = STATUS_DEFAULT;
            Review = 0;
            Rate = 0;
            Publisher = null;
            Author = null;
            Conservation = null;
            Place = null;
            Notes = null;
            Order = ORDER_DEFAULT;
        }

        public object GetValue(MyCollectionFilterType filterType)
        {
            // Value-typed fields come back boxed; Grade returns the boxed int?, which is null when
            // no grade is set.
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    return Order;
                case MyCollectionFilterType.Title:
                    return Title;
                case MyCollectionFilterType.ReadStatus:
                    return Status;
                case MyCollectionFilterType.Rate:
                    return Rate;
                case MyCollectionFilterType.Review:
                    return Review;
                case MyCollectionFilterType.Grade:
                    return Conservation;
                case MyCollectionFilterType.Place:
                    return Place;
                case MyCollectionFilterType.Notes:
                    return Notes;
                case MyCollectionFilterType.Author:
                    return Author;
                case MyCollectionFilterType.Publisher:
                    return Publisher;
            }

            return null;
        }

        public string GetValueAsString(MyCollectionFilterType filterType)
        {
            string label = null;

            // Author and Publisher have no case here and give null, as does any filter type not
            // listed.
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    label = Order.ToString();
                    break;
                case MyCollectionFilterType.Title:
                    label = Title;
                    break;
                case MyCollectionFilterType.ReadStatus:
                    label = Status.ToString();
                    break;
                case MyCollectionFilterType.Rate:
                    label = Rate.ToString();
                    break;
                case MyCollectionFilterType.Review:
                    label = Review.ToString();
                    break;
                case MyCollectionFilterType.Grade:
                    // With no grade, -1 is returned; SetValueFromSuggestSearch reads -1 as below
                    // zero and clears Conservation, so the round trip is kept.
                    label = Conservation.HasValue ? Conservation.Value.ToString() : "-1";
                    break;
                case MyCollectionFilterType.Place:
                    // A null Place becomes "0", which SetValueFromSuggestSearch turns back into a
                    // null Place.
                    label = Place != null ? Place.Id.ToString() : "0";
                    break;
                case MyCollectionFilterType.Notes:
                    label = Notes;
                    break;
            }

            return label;
        }

        public string GetValueLabel(MyCollectionFilterType filterType)
        {
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    // Starts at the last-added label, so Order 0 and any value outside 1 to 5 show
                    // that label.
                    var orderLabel = Strings.Strings.OrderByLastAdded;
                    switch (Order)
                    {
                        case 1:
                            orderLabel = Strings.Strings.OrderByTitleAZ;
                            break;
                        case 2:
                            orderLabel = Strings.Strings.OrderByTitleZA;
                            break;
                        case 3:
                            orderLabel = Strings.Strings.OrderByLastPublished;
                            break;
                        case 4:
                            orderLabel = Strings.Strings.OrderByLastPublishedDesc;
                            break;
                        case 5:
                            orderLabel = Strings.Strings.OrderByTopRate;
                            break;
                    }

                    return orderLabel;
                case MyCollectionFilterType.ReadStatus:
                    string statusLabel = null;

                    // Only 2 and 3 carry a label; the default 1 and any other value give null, so
                    // an inactive status shows no text.
                    switch (Status)
                    {
                        case 2:
                            statusLabel = Strings.Strings.ComicsRead;
                            break;
                        case 3:
                            statusLabel = Strings.Strings.ToRead;
                            break;
                    }

                    return statusLabel;
                case MyCollectionFilterType.Rate:
                    string rateLabel = null;
                    // Rate 1 and 2 mean rated and not rated; 3 to 7 map to Rate minus 2 stars,
                    // e.g. Rate 5 gives "3 " plus the plural star word. Only Rate 3 uses the
                    // singular word.
                    if (Rate > 0)
                    {
                        switch (Rate)
                        {
                            case 1:
                                rateLabel = Strings.Strings.Rated;
                                break;
                            case 2:
                                rateLabel = Strings.Strings.NotRated;
                                break;
                            case 3:
                                rateLabel = "1 " + Strings.Strings.Star;
                                break;
                            case 4:
                                rateLabel = "2 " + Strings.Strings.Stars;
                                break;
                            case 5:
                                rateLabel = "3 " + Strings.Strings.Stars;
                                break;
                            case 6:
                                rateLabel = "4 " + Strings.Strings.Stars;
                                break;
                            case 7:
                                rateLabel = "5 " + Strings.Strings.Stars;
                                break;
                        }
                    }

                    return rateLabel;
                case MyCollectionFilterType.Review:
                    string reviewLabel = null;
                    // Review 1 and 2 mean with and without a review; 0 and any other value give
                    // null.
                    switch (Review)
                    {
                        case 1:
                            reviewLabel = Strings.Strings.WithReview;
                            break;
                        case 2:
                            reviewLabel = Strings.Strings.WithoutReview;
                            break;
                    }

                    return reviewLabel;
                case MyCollectionFilterType.Grade:
                    // The stored int is taken as a ComicGrades value and named through
                    // GetComicGradeName; no grade gives null.
                    return Conservation.HasValue ? CommonFunctions.GetComicGradeName((Common.CommonEnums.ComicGrades)Conservation.Value) : null;
                case MyCollectionFilterType.Place:
                    return Place != null ? Place.Name : null;
                case MyCollectionFilterType.Author:
                    return Author != null ? Author.Label : null;
                case MyCollectionFilterType.Publisher:
                    return Publisher != null ? Publisher.Label : null;
                case MyCollectionFilterType.Notes:
                    return Notes;
            }

            return null;
        }

        public bool SetValueFromSuggestSearch(MyCollectionFilterType filterType, SuggestSearch value)
        {
            // Reports whether the filter may have changed: Title and the numeric cases compare
            // before writing, while Author, Publisher, Grade, Place and Notes always report true.
            // Filter types without a case, such as EditionStatus, leave the filter as it is and
            // return false.
            var changed = false;

            switch (filterType)
            {
                case MyCollectionFilterType.Title:
                    // Re-picking the same title text returns false; a null value clears a title
                    // that was set.
                    if (value != null)
                    {
                        if (Title != value.Value)
                        {
                            Title = value.Value;
                            changed = true;
                        }
                    }
                    else if (Title != null)
                    {
                        Title = null;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.Author:
                    // Assigned as given, with no comparison, so picking the same suggestion again
                    // still reports a change; a null value clears the filter.
                    Author = value;
                    changed = true;
                    break;
                case MyCollectionFilterType.Publisher:
                    Publisher = value;
                    changed = true;
                    break;
                case MyCollectionFilterType.OrderBy:
                    var labelSortOption = 1;
                    // The cases from here to Place read value.Value with no null check, so value
                    // must not be null. int.TryParse writes 0 on failure, so non-numeric text sets
                    // Order to 0 rather than keeping the 1 it was initialised with.
                    int.TryParse(value.Value, out labelSortOption);
                    if (Order != labelSortOption)
                    {
                        Order = labelSortOption;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.ReadStatus:
                    var labelStatus = 1;
                    // As with the order, unparsable text gives Status 0, which differs from
                    // STATUS_DEFAULT and so counts as an active filter that has no label.
                    int.TryParse(value.Value, out labelStatus);
                    if (Status != labelStatus)
                    {
                        Status = labelStatus;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.Rate:
                    int labelRate;
                    // Rate and Review take the parsed number as it is; 0 means off, so "0" or
                    // unparsable text clears these filters.
                    int.TryParse(value.Value, out labelRate);
                    if (Rate != labelRate)
                    {
                        Rate = labelRate;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.Review:
                    var labelReviewStatus = 0;
                    int.TryParse(value.Value, out labelReviewStatus);
                    if (Review != labelReviewStatus)
                    {
                        Review = labelReviewStatus;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.Grade:
                    var intValue = -1;
                    // The text "-1" or any negative number clears the grade; unparsable text
                    // parses to 0, which is a set grade and not a cleared one.
                    int.TryParse(value.Value, out intValue);
                    if (intValue < 0)
                    {
                        Conservation = null;
                    }
                    else
                    {
                        Conservation = intValue;
                    }

                    changed = true;
                    break;
                case MyCollectionFilterType.Place:
                    // Only the exact text "0" clears the place; any other text builds a new
                    // MyPlace from the parsed id and the suggestion's Label, with id 0 if the text
                    // is not numeric.
                    if (value.Value != "0")
                    {
                        var placeId = -1;
                        int.TryParse(value.Value, out placeId);
                        var place = new MyPlace { Id = placeId, Name = value.Label };

                        Place = place;
                    }
                    else
                    {
                        Place = null;
                    }

                    changed = true;
                    break;
                case MyCollectionFilterType.Notes:
                    // Unlike the other cases after Author and Publisher, Notes accepts a null
                    // value, which clears the notes.
                    if (value != null)
                    {
                        Notes = value.Value;
                    }
                    else
                    {
                        Notes = null;
                    }

                    changed = true;
                    break;
            }

            return changed;
        }

        #endregion
    }
}
