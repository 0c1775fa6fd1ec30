/*
 * Holds values under string keys so one part of the app can leave an object for another part to
 * collect once. Add overwrites any value already stored under the key. PickUp returns the value
 * and removes it, so a second PickUp for the same key gets the default, while Contains checks for
 * a key without removing it.
 */
using System.Collections.Generic;
using Selritro.Core.Common.Exceptions;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.MailboxService))]

namespace Selritro.Core.Services
{
    public class MailboxService : IMailboxService
    {
        private Dictionary<string, object> objectMessages;

        public MailboxService()
        {
            objectMessages = new Dictionary<string, object>();
        }

        public void Add<T>(string key, T value)
        {
            objectMessages[key] = value;
        }

        public bool Contains(string key)
        {
            return objectMessages.ContainsKey(key);
        }

        public T PickUp<T>(string key)
        {
            var result = default(T);
            if (objectMessages.ContainsKey(key))
            {
                // The cast throws InvalidCastException when the stored value is not a T, and the
                // entry stays in the dictionary because removal comes after the cast.
                result = (T)objectMessages[key];
                objectMessages.Remove(key);
            }

            return result;
        }

        /// <summary>
        /// Works like the other overload, but a missing key returns the caller's defaultValue
        /// instead of default(T).
        /// </summary>
        public T PickUp<T>(string key, T defaultValue)
        {
            var result = defaultValue;
            if (objectMessages.ContainsKey(key))
            {
                result = (T)objectMessages[key];
                objectMessages.Remove(key);
            }

            return result;
        }
    }
}
