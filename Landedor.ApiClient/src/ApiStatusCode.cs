/*
 * Status values for the API; None is first, so it is the default.
 */
namespace Landedor.ApiClient
{
    public enum ApiStatusCode
    {
        None,
        Deploying,
        MaintenanceMode,
        AuthUnavailable,
        BadRequestUrl,
        Unknown,
        ConsentServiceError
    }
}
