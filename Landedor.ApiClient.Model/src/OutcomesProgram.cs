/*
 * Reads an outcomes program from JSON, checking is_enabled before anything else.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landedor.ApiClient.Model
{
    public class OutcomesProgram
    {
        public string Name { get; private set; }

        public string ShortHtmlDescription { get; private set; }

        public string RewardSummary { get; private set; }

        public bool IsEnabled { get; private set; }

        private OutcomesProgram() { }

        public static OutcomesProgram FromJson(JObject jobj)
        {
            var program = new OutcomesProgram();

			program.IsEnabled = jobj.Get<bool>("is_enabled");

            // A missing is_enabled reads as false. A disabled program does not read Name,
            // RewardSummary or ShortHtmlDescription, so they stay null.
            if (program.IsEnabled)
            {
                program.Name = jobj.Get<string>("name");
                program.RewardSummary = jobj.Get<string>("reward_summary");
                program.ShortHtmlDescription = jobj.Get<string>("short_description");
            }

            return program;
        }
    }
}
