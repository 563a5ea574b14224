/*
 * Looks up employer group codes through the API and copies the returned employer settings into the
 * user auth info and the AppSettings singleton. IsValidEmployer and UpdateEmployerSettings each
 * look up a code and pass a usable response to SetEmployerSettings. GetCorrectedSignInUrl does the
 * same for a code found in a branded login URL, then builds a replacement URL.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Internal;
using Landedor.ApiClient.Model;

namespace TellaLor.Core
{
    public class Employer : IEmployer, ISharedLogic
    {
        private IApiClient apiClient;
        private ILoggerManager logger;
        private IUserAuthInfo userAuthInfo;
        /// <summary>
        /// This is the query-string parameter that GetCorrectedSignInUrl reads a group code from.
        /// </summary>
        private readonly string programCodeKey = "pc";

        public Employer(IApiClient apiClient, ILoggerManager logger, IUserAuthInfo userAuthInfo)
        {
            this.apiClient = apiClient;
            this.logger = logger;
            this.userAuthInfo = userAuthInfo;
        }

        /// <summary>
        /// A null response changes nothing. The branded login URL is read only after
        /// EmployerBaseUrl has been set.
        /// </summary>
        public void SetEmployerSettings(GetEmployerNameByGroupCodeApiRequest.GetEmployerNameByGroupCodeApiResponse response)
        {
            if (response == null)
            {
                return;
            }

            userAuthInfo.EmployerOrganization = response.EmployerName;
            AppSettings.Instance.CcSupportEmailEnabled = response.CcSupportEmailEnabled;
            AppSettings.Instance.SupportEmailReplyAddress = response.EmailReplyAddress;
            AppSettings.Instance.IsDualLogin = response.IsDualLogin;
            AppSettings.Instance.IsSSO = response.IsSSO;
            AppSettings.Instance.SingleSignOutEnabled = response.SingleSignOutEnabled;
            AppSettings.Instance.InitialSignInUrl = response.SignInUrl;
            userAuthInfo.EmployerBaseUrl = Landedor.ApiClient.Internal.UrlUtilities.GetBaseUrl(response.BaseUrl);
            AppSettings.Instance.FinalSignInUrl = UrlUtilities.GetBrandedLoginUrl();
        }

        public async Task<bool> IsValidEmployer(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            var response = await apiClient.GetEmployerName(input);
            // An unknown code returns false and leaves every setting untouched; only a response
            // with a non-blank employer name is applied.
            if (string.IsNullOrWhiteSpace(response?.EmployerName))
            {
                return false;
            }

            SetEmployerSettings(response);
            
            return true;
        }

        public async Task UpdateEmployerSettings()
        {
            // Unlike IsValidEmployer, this applies any non-null response even if its employer name
            // is blank, and it tracks the event whether or not a response came back.
            var response = await apiClient.GetEmployerName(AppSettings.Instance.GroupCode);
            if (response != null)
            {
                SetEmployerSettings(response);
            }
            logger.TrackEvent("GroupCode", "Updated employer settings after sign out");
        }

        public async Task<string> GetCorrectedSignInUrl(string url)
        {
            if (UrlUtilities.IsBrandedLoginUrl(url) && HttpUtility.ContainsQueryStringParam(url, programCodeKey))
            {
                string newGroupCode = HttpUtility.GetQueryStringValue(url, programCodeKey);
                
                // A code equal to the current one, ignoring case, needs no switch and yields null.
                if (!string.IsNullOrWhiteSpace(newGroupCode) && !newGroupCode.Equals(AppSettings.Instance.GroupCode, StringComparison.OrdinalIgnoreCase))
                {
                    var response = await apiClient.GetEmployerName(newGroupCode);
                    // A code the API does not recognise switches nothing, and the URL is left as
                    // it is.
                    if (string.IsNullOrWhiteSpace(response?.EmployerName))
                    {
                        return null;
                    }

                    // The group code is stored before the settings are applied.
                    AppSettings.Instance.GroupCode = newGroupCode;
                    SetEmployerSettings(response);

                    AppSettings.Instance.AddHostsToWhitelist(AppSettings.Instance.EmployerBaseUrl);

                    // With EmployerOrganization "North Office" and code "abc", the query ends
                    // ?e=North+Office&wv=true&pc=abc; the code itself is appended without
                    // encoding.
                    return AppSettings.Instance.EmployerBaseUrl + Constants.BrandedLoginPath + "?e=" + System.Web.HttpUtility.UrlEncode(AppSettings.Instance.EmployerOrganization) + "&wv=true&pc=" + newGroupCode;
                }
            }

            // Null tells the caller that the URL needs no change.
            return null;
        }
    }    
}
