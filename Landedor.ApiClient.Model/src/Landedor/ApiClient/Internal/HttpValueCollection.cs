/*
 * Holds query-string parameters as an ordered list of HttpValue entries that may repeat keys,
 * looking keys up case-insensitively. The query constructors parse a raw string into entries
 * through FillFromString, optionally percent-decoding. ToString writes the entries back as
 * key=value pairs joined by '&', optionally percent-encoding. The key-based helpers sit on top of
 * the inherited Collection methods, so entries added either way are seen by both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Landedor.ApiClient.Internal
{
    public class HttpValueCollection : System.Collections.ObjectModel.Collection<HttpValue>
    {
        public HttpValueCollection()
        {
        }

        /// <summary>
        /// Treats the query as percent-encoded.
        /// </summary>
        public HttpValueCollection(string query)
            : this(query, true)
        {
        }

        public HttpValueCollection(string query, bool urlencoded)
        {
            // A null or empty query leaves the collection empty instead of adding a blank entry.
            if (!string.IsNullOrEmpty(query))
            {
                this.FillFromString(query, urlencoded);
            }
        }

        /// <summary>
        /// Reads or writes only the first entry whose key matches ignoring case; First throws
        /// InvalidOperationException when nothing matches, so call ContainsKey beforehand.
        /// </summary>
        public string this[string key]
        {
            get { return this.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value; }
            set { this.First(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value = value; }
        }

        public void Add(string key, string value)
        {
            this.Add(new HttpValue(key, value));
        }

        public bool ContainsKey(string key)
        {
            return this.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public string[] GetValues(string key)
        {
            // Returns every matching value in insertion order, or an empty array when none match.
            return this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).ToArray();
        }

        public void Remove(string key)
        {
            // Matches are copied to a list first, since removing from the collection while
            // enumerating it would invalidate the enumerator.
            List<HttpValue> itemsToRemove = this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).ToList();

            foreach (HttpValue httpValue in itemsToRemove)
            {
                this.Remove(httpValue);
            }
        }

        public override string ToString()
        {
            return this.ToString(true);
        }

        public virtual string ToString(bool urlencoded)
        {
            return this.ToString(urlencoded, null);
        }

        public virtual string ToString(bool urlencoded, IDictionary excludeKeys)
        {
            if (this.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            foreach (HttpValue httpValue in this)
            {
                string key = httpValue.Key;
                // excludeKeys is checked with the raw key before encoding, using that dictionary's
                // own key comparison rather than this class's case-insensitive one.
                if (excludeKeys == null || !excludeKeys.Contains(key))
                {
                    string value = httpValue.Value;
                    if (urlencoded && key != null)
                    {
                        key = Uri.EscapeDataString(key);
                    }

                    if (builder.Length > 0)
                    {
                        builder.Append('&');
                    }

                    // A null key writes only the value with no '=', and a null or empty value
                    // writes nothing after '='; entries (a,"1"), (null,"x"), (b,"") give a=1&x&b=.
                    builder.Append(key != null ? (key + "=") : string.Empty);

                    if (value != null && value.Length > 0)
                    {
                        if (urlencoded)
                        {
                            value = Uri.EscapeDataString(value);
                        }

                        builder.Append(value);
                    }
                }
            }

            return builder.ToString();
        }

        private void FillFromString(string query, bool urlencoded)
        {
            var queryLength = query?.Length ?? 0;

            // Each pass of the outer loop reads one '&'-separated segment; the inner loop stops on
            // the '&', and the outer index++ steps past it.
            for (var index = 0; index < queryLength; index++)
            {
                var start = index;
                var equalIndex = -1;

                for (; index < queryLength; index++)
                {
                    var s = query[index];
                    if (s == '=')
                    {
                        // Only the first '=' splits key from value, so a=b=c gives key a and value
                        // b=c.
                        if (equalIndex < 0)
                        {
                            equalIndex = index;
                        }
                    }
                    else if (s == '&')
                    {
                        break;
                    }
                }

                string key = null, value = null;
                if (equalIndex >= 0)
                {
                    key = query.Substring(start, equalIndex - start);
                    value = query.Substring(equalIndex + 1, index - equalIndex - 1);
                }
                else
                {
                    // A segment with no '=' becomes an entry with a null key and the whole segment
                    // as value; an empty segment between "&&" becomes (null, "").
                    value = query.Substring(start, index - start);
                }

                // Segments whose key is whitespace are stored without unescaping; a key-less
                // segment's value is unescaped like any other value.
                if (urlencoded && !string.IsNullOrWhiteSpace(key))
                {
                    // UnescapeDataString decodes only percent escapes, so '+' stays a plus sign
                    // rather than becoming a space.
                    this.Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value ?? string.Empty));
                }
                else
                {
                    this.Add(key, urlencoded && key == null ? Uri.UnescapeDataString(value) : value);
                }

                // A trailing '&' ends the loop without another pass, so the empty last segment is
                // added here as (null, "").
                if (index == queryLength - 1 && query[index] == '&')
                {
                    this.Add(null, string.Empty);
                }
            }
        }
    }
}
