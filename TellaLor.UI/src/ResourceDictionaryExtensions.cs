/*
 * Typed lookup into a ResourceDictionary; a value of another type makes the cast throw.
 */
using Xamarin.Forms;

namespace TellaLor.UI
{
    public static class ResourceDictionaryExtensions
    {
        public static T Get<T>(this ResourceDictionary dictionary, string key) => (T)dictionary[key];
    }
}
