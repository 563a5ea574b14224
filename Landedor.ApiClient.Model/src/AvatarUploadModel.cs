/*
 * Carries an encoded avatar image string and its size label, both freely settable.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
	public class AvatarUploadModel
    {
        public string EncodedString { get; set; }
        public string Size { get; set; }
    }
}
