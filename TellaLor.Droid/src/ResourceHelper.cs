using System.Reflection;

using Android.App;

namespace TellaLor.Droid
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Looks up a string resource by its field name; an unknown name leaves GetField returning
        /// null and the next call throws.
        /// </summary>
        public static string Localize(this string resourceName)
        {
            var resourceId = (int)typeof(Resource.String).GetField(resourceName).GetValue(null);
            return Application.Context.Resources.GetString(resourceId);
        }
    }

    public static class StringTranslator
    {
        /// <summary>
        /// A message that names a string resource, such as "error.message.http.forbidden" for
        /// error_message_http_forbidden, gives that text; any other message is shown as it is.
        /// </summary>
        public static string Translate(string message)
        {
            var resourceName = message.Replace('.', '_');
            return typeof(Resource.String).GetField(resourceName) != null ? resourceName.Localize() : message;
        }
    }
}
