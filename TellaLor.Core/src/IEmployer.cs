/*
 * Declares employer handling: applying settings from a group-code name lookup response, refreshing
 * those settings, validating employer input, and correcting a sign-in URL.
 */
using Landedor.ApiClient;
using System.Threading.Tasks;
namespace TellaLor.Core
{
    public interface IEmployer
    {
        void SetEmployerSettings(GetEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCodeApiResponse response);

        Task UpdateEmployerSettings();

        Task<bool> IsValidEmployer(string input);

        Task<string> GetCorrectedSignInUrl(string url);
    }
}
