/*
 * Three string identifiers, exposed as public fields rather than properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class RecommendedActivityParameter
    {
	    public string ChallengeID;
		public string HistoryID;
		public string Algorithm;
    }
}
