/*
 * Declares push-notification registration: a settable untyped registration id, plus
 * subscribe-by-tags and unsubscribe calls.
 */
using System.Collections.Generic;

namespace Selritro.Core.Services
{
    public interface INotificationService
    {
        object RegistrationID { get; set; }

        void Subscribe(List<string> tags);
        void Unsubscribe();
    }
}
