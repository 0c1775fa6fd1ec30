/*
 * Declares a keyed, generically typed store: Add writes a value, Contains tests a key, and PickUp
 * reads, optionally with a fallback.
 */
namespace Selritro.Core.Services
{
    public interface IMailboxService
    {
        void Add<T>(string key, T value);
        bool Contains(string key);
        T PickUp<T>(string key);
        T PickUp<T>(string key, T defaultValue);
    }
}
