/*
 * Holds a user list's id, title, privacy flag, type, cover and pegi value from JSON. Title,
 * IsPrivate, Type and Cover have backing fields and call RaisePropertyChanged after each
 * assignment, so edits to them on a bound instance are announced. Id and Pegi are plain
 * auto-properties whose later changes announce nothing. Nothing is derived or validated.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserList : BindableObject
    {
        /// <summary>
        /// Backing fields for the four properties whose setters announce changes.
        /// </summary>
        private string title;
        private bool isPrivate;
        private int type;
        private string cover;

        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                // Assigning the same title again still raises the notification, because the setter
                // does not compare old and new values.
                RaisePropertyChanged(nameof(Title));
            }
        }

        [JsonProperty(PropertyName = "isPrivate")]
        public bool IsPrivate
        {
            get
            {
                return isPrivate;
            }

            set
            {
                isPrivate = value;
                RaisePropertyChanged(nameof(IsPrivate));
            }
        }

        [JsonProperty(PropertyName = "type")]
        public int Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        [JsonProperty(PropertyName = "cover")]
        public string Cover
        {
            get
            {
                return cover;
            }

            set
            {
                cover = value;
                RaisePropertyChanged(nameof(Cover));
            }
        }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }
        #endregion
    }
}
