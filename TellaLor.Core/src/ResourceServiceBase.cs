/*
 * Base for services that reload their data when the user gains an auth token. A change of
 * HasAuthToken to true hands UpdateData to the batch-updates service under a key built from the
 * concrete type.
 */
using Landedor.ApiClient;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TellaLor.Core
{
    public abstract class ResourceServiceBase : ServiceBase
    {
        protected IUserAuthInfo UserAuthInfo;
        protected IBatchUpdatesService BatchUpdatesService;
        private readonly string batchUpdatesKey;

        public ResourceServiceBase(IUserAuthInfo userAuthInfo, IBatchUpdatesService batchUpdatesService)
        {
            // The key includes the concrete type name, so different subclasses use different keys.
            batchUpdatesKey = $"ResourceServiceBase {GetType().Name}";

            BatchUpdatesService = batchUpdatesService;
            UserAuthInfo = userAuthInfo;
            UserAuthInfo.PropertyChanged += UserAuthInfo_PropertyChanged;
        }

        void UserAuthInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasAuthToken" && UserAuthInfo.HasAuthToken)
            {
                BatchUpdatesService.BatchUpdates(batchUpdatesKey, UpdateData, 150);
            }
        }

        protected virtual void UpdateData()
        {
        }
    }
}
