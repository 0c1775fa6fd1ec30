/*
 * Deserialized models for the collection home screen: comic additions with chart data and counts,
 * recently added gallery items, and reading-list statistics with the next comic to read.
 * MyCollectionHome ties the three sections together, and several properties have private setters
 * that only the deserializer fills.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Models.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Collection of comics models.
    /// </summary>
    public class MyCollectionComic
    {
        /// <summary>
        /// Newtonsoft still fills this private setter because of the JsonProperty attribute, while
        /// other code can only read the list.
        /// </summary>
        [JsonProperty(PropertyName = "lastAdded")]
        public List<CollectionItem> LastAdded { get; private set; }

        [JsonProperty(PropertyName = "addings")]
        public List<ChartEntry<double, int>> Addings { get; set; }

        [JsonProperty(PropertyName = "addedThisYear")]
        public int AddedThisYear { get; set; }

        [JsonProperty(PropertyName = "addedThisMonth")]
        public int AddedThisMonth { get; set; }
    }

    /// <summary>
    ///     Collection of gallery images models.
    /// </summary>
    public class MyCollectionGallery
    {
        [JsonProperty(PropertyName = "lastAdded")]
        public List<CollectionItem> LastAdded { get; private set; }
    }

    /// <summary>
    ///     Colletion of a user's home category.
    /// </summary>
    public class MyCollectionHome
    {
        /// <summary>
        /// Like LastAdded, only the deserializer can set this section.
        /// </summary>
        [JsonProperty(PropertyName = "comic")]
        public MyCollectionComic Comic { get; private set; }

        [JsonProperty(PropertyName = "gallery")]
        public MyCollectionGallery Gallery { get; set; }

        [JsonProperty(PropertyName = "readingList")]
        public MyCollectionReadingList ReadingList { get; set; }
    }

    public class MyCollectionReadingList
    {
        /// <summary>
        /// Set only through deserialization, through the same private-setter pattern.
        /// </summary>
        [JsonProperty(PropertyName = "statistics")]
        public ReadingStatistics Statistics { get; private set; }

        [JsonProperty(PropertyName = "unreadCount")]
        public int UnreadCount { get; set; }

        [JsonProperty(PropertyName = "nextReading")]
        public ReadingListComic NextReading { get; set; }

        /// <summary>
        /// There is no JsonProperty, so it binds only to a JSON key matching its name, and other
        /// code may set it freely.
        /// </summary>
        public bool IsComicRead { get; set; }
    }
}
