/*
 * Holds a user list's id, title, description, type, privacy flag and ranking flag from JSON. It
 * also derives a shortened description for display, whose length limit depends on whether the
 * device is a tablet.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.Models
{
    /// <summary>
    /// Qualified because Xamarin.Forms, imported here for Device, defines its own BindableObject,
    /// so the bare name would be ambiguous.
    /// </summary>
    public class UpdatedUserList : ViewModel.Base.BindableObject
    {
        private string description;

        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                RaisePropertyChanged(nameof(Description));
                // TrimmedDescription is computed from description, so it is announced alongside
                // it.
                RaisePropertyChanged(nameof(TrimmedDescription));
            }
        }

        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        [JsonProperty(PropertyName = "isPrivate")]
        public bool IsPrivate { get; set; }

        [JsonProperty(PropertyName = "isRanked")]
        public bool IsRanked { get; set; }

        [JsonIgnore]
        public string TrimmedDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(description))
                {
                    string trimmedString = description;

                    // Device.Idiom is read on every get: tablets get a 220-character limit and
                    // every other idiom gets 110.
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        if (trimmedString.Length > 220)
                        {
                            trimmedString = trimmedString.Substring(0, 220);
                        }
                    }
                    else
                    {
                        if (trimmedString.Length > 110)
                        {
                            trimmedString = trimmedString.Substring(0, 110);
                        }
                    }

                    // Only text that was cut is trimmed back to its last space and given "..."; if
                    // it has no space, the hard cut is kept. Example: a 150-character phone
                    // description is cut to 110 characters; with the last space at index 104, the
                    // result is the first 104 characters plus "...", 107 in all.
                    if (trimmedString.Length != description.Length)
                    {
                        int lastSpace = trimmedString.LastIndexOf(' ');
                        trimmedString = (lastSpace >= 0 ? trimmedString.Substring(0, lastSpace) : trimmedString) + "...";
                    }

                    return trimmedString;
                }
                else
                {
                    // Null or empty descriptions yield null, not an empty string.
                    return null;
                }
            }
        }

        #endregion
    }
}
