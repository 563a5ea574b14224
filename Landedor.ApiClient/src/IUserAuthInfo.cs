/*
 * Holds the user's name, avatar URL, auth token, cookie value and employer details as settable
 * strings; HasAuthToken alone is read-only.
 */
namespace Landedor.ApiClient
{
    public interface IUserAuthInfo
    {
        string UserName { get; set; }
        string AvatarUrl { get; set; }
        string AuthToken { get; set; }
        bool HasAuthToken { get; }
        string CSLoginCookieValue { get; set; }
        string EmployerOrganization { get; set; }
        string GroupCode { get; set; }
        string EmployerBaseUrl { get; set; }
        string ProgramName { get; set; }

    }
}
