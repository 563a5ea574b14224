/*
 * Typed reads from a JObject for the FromJson parsers. Get tries, in order: the raw token, an enum
 * read as int, Convert.ChangeType, and a Value<T> fallback. Any failure returns default(T).
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public static class JTokenExtensions
    {
        public static T GetOptional<T>(this JObject self, string key)
        {
			try
			{
				return Get<T>(self, key);
			}
			catch (Exception)
			{
				return default(T);
			}
        }

        public static T Get<T>(this JObject self, string key)
        {
            try
            {
                JToken valToken;

                if (self.TryGetValue(key, out valToken))
                {
                    if (typeof(T) == typeof(JToken))
                    {
                        return (T)(object)valToken;
                    }

                    // Enums are read from their integer value, so 1 for DeviceAssociationStatus
                    // gives Connected. A name string fails the int read and yields the default.
                    if (typeof(T).IsEnum)
                    {
                        return (T)(object)valToken.Value<int>();
                    }

                    try
                    {
                        return (T)Convert.ChangeType(valToken, typeof(T));
                    }
                    catch (InvalidCastException)
                    {
                        // Reached when ChangeType cannot convert the token, for example a JObject
                        // requested as JObject. Nullable targets are converted to their underlying
                        // type.
                        var targetType = typeof(T);
                        var valToRet = valToken.Value<T>();
                        if (valToRet == null)
                            return default(T);

                        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition().Equals(typeof(Nullable<>))) //Value types that are nullable.
                        {
                            targetType = Nullable.GetUnderlyingType(targetType);
                            return (T)Convert.ChangeType(valToRet, targetType);
                        }
                        else //Reference types that cannot be nullable.
                        {
                            return (T)Convert.ChangeType(valToRet, typeof(T));
                        }
                    }
                }

                // This exception is caught just below, so a missing key also ends in default(T): 0
                // for int, null for string and DateTime.MinValue for DateTime.
                throw new KeyNotFoundException(key);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
