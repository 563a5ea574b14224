/*
 * Exposes a user's sign-in and employer details as properties whose values live in the AppSettings
 * context, so every getter reads from the context. Each setter first writes the value into the
 * context, then hands it with OnPropertyChanged to SetProperty. The private fields only receive
 * copies through SetProperty. The constructor publishes itself through the static Instance field.
 * The API client and batch service are resolved from the context's container on first use.
 */
using Landedor.ApiClient;

using Landedor.ApiClient.Model;
using Autofac;

namespace TellaLor.Core
{
    public class UserAuthInfo : ServiceBase, IUserAuthInfo
    {
        /// <summary>
        /// Each constructor call overwrites this, so it refers to the most recently built instance.
        /// </summary>
        public static UserAuthInfo Instance;

        /// <summary>
        /// HasAuthToken has no setter of its own, so this raises its change notice by name; the
        /// CSLoginCookieValue setter calls it.
        /// </summary>
        public void Notify(){
            OnPropertyChanged("HasAuthToken");
        }

        #region stored fields
        private string userName;
        public string UserName {
            get { return Context.UserName; }
            // The assignment inside the argument stores the value in the context before
            // SetProperty runs.
            set { this.SetProperty(ref userName, Context.UserName = value, OnPropertyChanged, nameof(UserName)); }
        }

        public bool? SingleSignOutEnabled => Context.SingleSignOutEnabled;

        private string avatarUrl;
        public string AvatarUrl {
            get { return Context.AvatarUrl; }
            set { this.SetProperty(ref avatarUrl, Context.AvatarUrl = value, OnPropertyChanged, nameof(AvatarUrl)); }
        }

        private string authToken;
        public string AuthToken {
            get { return Context.AuthToken; }
            set { this.SetProperty(ref authToken, Context.AuthToken = value, OnPropertyChanged, nameof(AuthToken)); }
        }

        /// <summary>
        /// This checks the encrypted token in the context, not AuthToken, so it is true only when
        /// that stored string has non-whitespace text.
        /// </summary>
        public bool HasAuthToken => !string.IsNullOrWhiteSpace(Context.EncryptedAuthToken);

        private string cSLoginCookieValue;
        public string CSLoginCookieValue {
            get { return Context.CSLoginCookieValue; }
            set
            {
                this.SetProperty(ref cSLoginCookieValue, Context.CSLoginCookieValue = value, OnPropertyChanged, nameof(CSLoginCookieValue));
                // This runs after SetProperty on every assignment of the cookie, so listeners hear
                // about HasAuthToken too.
                Notify();
            }
        }

        private string employerOrganization;
        public string EmployerOrganization
        {
            get { return Context.EmployerOrganization; }
            set { this.SetProperty(ref employerOrganization, Context.EmployerOrganization = value, OnPropertyChanged, nameof(EmployerOrganization)); }
        }


        private string groupCode;
        public string GroupCode
        {
            get { return Context.GroupCode; }
            set { this.SetProperty(ref groupCode, Context.GroupCode = value, OnPropertyChanged, nameof(GroupCode)); }
        }

        private string employerBaseUrl;
        public string EmployerBaseUrl
        {
            get { return Context.EmployerBaseUrl; }
            set { this.SetProperty(ref employerBaseUrl, Context.EmployerBaseUrl = value, OnPropertyChanged, nameof(EmployerBaseUrl)); }
        }

        private string programName;
        public string ProgramName
        {
            get { return Context.ProgramName; }
            set { this.SetProperty(ref programName, Context.ProgramName = value, OnPropertyChanged, nameof(ProgramName)); }
        }

        #endregion stored fields

        AppSettings Context { get; set; }

        IApiClient apiClient;
        /// <summary>
        /// The client is resolved from the context's container on first read and cached, so Context
        /// must already be set.
        /// </summary>
        IApiClient ApiClient {
            get {
                return apiClient ?? (apiClient = Context.IoCContainer.Resolve<IApiClient> ());
            }
        }

        IBatchUpdatesService batchUpdatesService;
        IBatchUpdatesService BatchUpdatesService {
            get {
                return batchUpdatesService ?? (batchUpdatesService = Context.IoCContainer.Resolve<IBatchUpdatesService> ());
            }
        }

        public UserAuthInfo (AppSettings context)
		{
            // This runs before Context is assigned, so Instance is published with its Context
            // still unset.
            Instance = this;
            Context = context;
		}
    }
}
