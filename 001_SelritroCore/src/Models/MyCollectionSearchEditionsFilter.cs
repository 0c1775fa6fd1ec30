/*
 * Flattens a MyCollectionEditionsFilter into the shape posted for an editions search, parsing the
 * publisher to an id and reducing the sort order to 0 or 1.
 */
using System;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Edition's collection search filter to post.
    /// </summary>
    public class MyCollectionSearchEditionsFilter
    {
        #region Model Properties

        public string Title { get; set; }

        public int Status { get; set; }

        public bool? OnlyHidden { get; set; }

        public int? PublisherId { get; set; }

        public int Order { get; set; }

        #endregion

        public MyCollectionSearchEditionsFilter(MyCollectionEditionsFilter baseFilter)
        {
            Title = baseFilter.Title;
            Status = baseFilter.Status;
            // The bool is copied into a bool?, so OnlyHidden here is always true or false and
            // never null.
            OnlyHidden = baseFilter.OnlyHidden;


            if (baseFilter.Publisher != null)
            {
                var publisherIdInt = 0;
                // A non-numeric publisher Value leaves PublisherId null.
                var couldParsePublisherId = Int32.TryParse(baseFilter.Publisher.Value, out publisherIdInt);
                if (couldParsePublisherId)
                {
                    PublisherId = publisherIdInt;
                }
            }

            // Order 2 becomes 1 and every other value, the default 1 included, becomes 0; e.g. 3
            // or 5 also give 0.
            if (baseFilter.Order == 2)
            {
                Order = 1;
            }
            else
            {
                Order = 0;
            }
        }
    }
}
