/*
 * Flattens a MyCollectionComicsFilter into the id-based shape posted for a comics search: the
 * author, publisher and place become integer ids, and the other fields are copied. All values are
 * taken once in the constructor and do not follow later changes to the source filter.
 */
using System;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Comic's collection search filter to post.
    /// </summary>
    public class MyCollectionSearchComicsFilter
    {
        #region Model Properties

        public string Title { get; set; }

        public int Status { get; set; }

        public int Review { get; set; }

        public int Rate { get; set; }

        public int? PublisherId { get; set; }

        public int? AuthorId { get; set; }

        public int? Conservation { get; set; }

        public int? PlaceId { get; set; }

        public string Notes { get; set; }

        public int Order { get; set; }
        #endregion

        /// <summary>
        /// baseFilter must not be null, since every field is read from it without a check.
        /// </summary>
        public MyCollectionSearchComicsFilter(MyCollectionComicsFilter baseFilter)
        {
            Title = baseFilter.Title;
            Status = baseFilter.Status;
            Review = baseFilter.Review;
            Rate = baseFilter.Rate;

            if (baseFilter.Author != null)
            {
                var authorIdInt = 0;
                // The suggestion's Value is taken as the id; non-numeric text leaves AuthorId
                // null, the same as having no author filter.
                var couldParseAuthorId = Int32.TryParse(baseFilter.Author.Value, out authorIdInt);
                if (couldParseAuthorId)
                {
                    AuthorId = authorIdInt;
                }
            }

            if (baseFilter.Publisher != null)
            {
                var publisherIdInt = 0;
                // Publisher follows the same rule: unparsable text leaves PublisherId null.
                var couldParsePublisherId = Int32.TryParse(baseFilter.Publisher.Value, out publisherIdInt);
                if (couldParsePublisherId)
                {
                    PublisherId = publisherIdInt;
                }
            }

            Title = baseFilter.Title;
            Conservation = baseFilter.Conservation;
            if (baseFilter.Place != null)
            {
                // Place.Id is copied as it is, so a place built from unparsable text carries id 0.
                PlaceId = baseFilter.Place.Id;
            } 
            else
            {
                PlaceId = null;
            }
            Notes = baseFilter.Notes;
            Order = baseFilter.Order;
        }
    }
}
