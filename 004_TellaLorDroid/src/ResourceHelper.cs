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
}
