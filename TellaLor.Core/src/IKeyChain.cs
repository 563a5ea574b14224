/*
 * Declares a generic key-value store offering lookup with a default, save, single-key delete and
 * clear-all.
 */
namespace TellaLor.Core
{
    public interface IKeyChain
    {
        void Clear();

        T Find<T>(string key, T defaultValue = default(T));

        void Save<T>(string key, T value);

        void Delete(string key);
    }
}
