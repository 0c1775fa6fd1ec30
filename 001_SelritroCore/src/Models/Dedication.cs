/*
 * Holds one gallery photo tied to a comic: ids, photo URL, author, description, Pegi and optional
 * raw image bytes. Photo and Author notify on set; the rest are plain. DedicationDetail extends it
 * with the user who posted it.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class Dedication : BindableObject
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "comicId")]
        public int ComicId { get; set; }

        /// <summary>
        /// Backing field for Photo, which notifies on every assignment.
        /// </summary>
        private string photo;
        [JsonProperty(PropertyName = "photo")]
        public string Photo {
            get { return photo; }
            set {
                photo = value;
                RaisePropertyChanged("Photo");
            }
        }

        private Author author;
        [JsonProperty(PropertyName = "author")]
        public Author Author
        {
            get { return author; }
            set
            {
                author = value;
                RaisePropertyChanged("Author");
            }
        }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// JsonIgnore keeps these bytes out of both reading and writing JSON, so they exist only in
        /// memory once set.
        /// </summary>
        [JsonIgnore]
        public byte[] PhotoBytes { get; set; }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }

        public Dedication()
        {
        }
    }
}
