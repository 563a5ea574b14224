/*
 * Holds one mutable query-string parameter; Key and Value are plain settable strings, and either
 * may be null.
 */
namespace Landedor.ApiClient.Internal
{
    public sealed class HttpValue
    {
        public HttpValue()
        {
        }

        public HttpValue(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }
    }
}
