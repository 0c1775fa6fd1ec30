/*
 * Represents an edition listed for a box, with a per-item status read from JSON and two
 * client-only flags. Status, IsStatusChanging and AddedToBox raise change notifications; the
 * descriptive fields read from JSON do not.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxEdition : BindableObject
    {
        #region Properties

        private CommonEnums.BoxItemStatus status;
        [JsonProperty(PropertyName = "status")]
        public CommonEnums.BoxItemStatus Status
        {
            get { return status; }
            set { status = value; RaisePropertyChanged(nameof(Status)); }
        }

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty(PropertyName = "cover")]
        public string Cover { get; set; }

        [JsonProperty(PropertyName = "nextIssue")]
        public string NextIssue { get; set; }

        [JsonProperty(PropertyName = "publishedIssues")]
        public int PublishedIssues { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so this flag and AddedToBox are never read from or written to JSON,
        /// and both start false on each new instance.
        /// </summary>
        private bool isStatusChanging;
        [JsonIgnore]
        public bool IsStatusChanging
        {
            get { return isStatusChanging; }
            set { isStatusChanging = value; RaisePropertyChanged(nameof(IsStatusChanging)); }
        }

        private bool addedToBox;
        [JsonIgnore]
        public bool AddedToBox
        {
            get { return addedToBox; }
            set { addedToBox = value; RaisePropertyChanged(nameof(AddedToBox)); }
        }

        #endregion
    }
}
