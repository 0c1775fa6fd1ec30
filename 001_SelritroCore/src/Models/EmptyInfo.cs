/*
 * Holds the content shown when a list has nothing to display: image, title, message and a button
 * action. All four properties notify on every assignment, so one instance can be reused and
 * refilled while a view stays bound to it. Values come from JSON keys of the same names.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class EmptyInfo : BindableObject
    {
        private string image;
        [JsonProperty(PropertyName = "image")]
        public string Image
        {
            get { return image; }
            set {
                image = value;
                RaisePropertyChanged("Image");
            }
        }

        private string title;
        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        private string message;
        [JsonProperty(PropertyName = "message")]
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
            }
        }

        /// <summary>
        /// Backing field for ButtonAction, which notifies when the whole action object is replaced.
        /// </summary>
        private ButtonAction buttonAction;
        [JsonProperty(PropertyName = "buttonAction")]
        public ButtonAction ButtonAction
        {
            get { return buttonAction; }
            set
            {
                buttonAction = value;
                RaisePropertyChanged("ButtonAction");
            }
        }

        public EmptyInfo()
        {
        }
    }
}
