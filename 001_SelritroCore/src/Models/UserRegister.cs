/*
 * Registration data held in plain properties with no JSON names or change notification;
 * ReceiveOffers starts true and every other member starts at its default.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserRegister : BindableObject
    {
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string AppleId { get; set; }
        public string FacebookToken { get; set; }
        public string AppId { get; set; }
        public int Timestamp { get; set; }
        public string AppSecret { get; set; }
        public bool ReceiveOffers { get; set; } = true;
    }
}
