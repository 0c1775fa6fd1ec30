/*
 * Deserialized shape of a list as the API returns it, with a few sample comics for preview, built
 * on BindableObject so views can bind to it. Title, Type, Creator, SampleIssues and UserLike raise
 * a change notification on every set, even when the new value equals the old one. Id, the three
 * counts and IsPrivate are plain auto-properties that raise nothing, so changing them after
 * binding leaves bound views unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Base list model to show with its 3 first issues as a sample.
    /// </summary>
    public class ListBase : BindableObject
    {
        private string title;
        private int type;
        private UserData creator;
        private List<ListSampleComic> sampleIssues;
        private bool userLike;

        #region Model Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        [JsonProperty(PropertyName = "type")]
        public int Type
        {
            get => type;
            set
            {
                type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Setting UserLike does not touch this count; code that toggles a like has to adjust
        /// LikeCount itself, and no notification follows that change.
        /// </summary>
        [JsonProperty(PropertyName = "likeCount")]
        public int LikeCount { get; set; }

        [JsonProperty(PropertyName = "commentCount")]
        public int CommentCount { get; set; }

        [JsonProperty(PropertyName = "comicCount")]
        public int ComicCount { get; set; }

        [JsonProperty(PropertyName = "creator")]
        public UserData Creator
        {
            get => creator;
            set
            {
                creator = value;
                RaisePropertyChanged(nameof(Creator));
            }
        }

        /// <summary>
        /// Only replacing the whole list notifies; adding or removing items in the existing List
        /// raises nothing, since List is not an observable collection.
        /// </summary>
        [JsonProperty(PropertyName = "sampleIssues")]
        public List<ListSampleComic> SampleIssues
        {
            get => sampleIssues;
            set
            {
                sampleIssues = value;
                RaisePropertyChanged(nameof(SampleIssues));
            }
        }

        [JsonProperty(PropertyName = "isPrivate")]
        public bool IsPrivate { get; set; }

        [JsonProperty(PropertyName = "userLike")]
        public bool UserLike
        {
            get => userLike;
            set
            {
                userLike = value;
                RaisePropertyChanged(nameof(UserLike));
            }
        }

        #endregion
    }
}
