/*
 * Declares two settings stores. Group values are read with a default or by type. The secure store
 * saves, reads and deletes strings or typed values, and its saves return a bool.
 */
namespace Selritro.Core.Services
{
    public interface ISettingsService
    {
        string GetValueOrDefaultForGroup(string key, string defaultValue);
        T GetValueOrDefaultForGroup<T>(string key);
        void AddOrUpdateValueForGroup(string key, string value);
        void AddOrUpdateValueForGroup<T>(string key, T value);

        bool SecureStoreSave(string key, string data);
        string SecureStoreRead(string key);

        bool SecureStoreSave<T>(string key, T value);
        T SecureStoreRead<T>(string key);
        void SecureStoreDelete(string key);
    }
}
