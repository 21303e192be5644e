/*
 * Keeps two static registries that every instance and derived class shares: one maps an account
 * registration string to its data store, the other maps it to its data layer. Stores and layers
 * are added once per registration. GetAccountDataLayer first works out which account the current
 * WCF call belongs to, then looks up that account's layer.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using NLog;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Core.Xpo.Service;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace sytevel.Service.Core.Xpo.Service
{
    public class CachedAccountObjectService : CachedObjectServiceBase
    {
        /// <summary>
        /// Keyed by IAccountDataStore.Registration. The first store added under a registration
        /// stays, and later ones are ignored.
        /// </summary>
        static Dictionary<string, IAccountDataStore> accountDataStoreDictionary = new Dictionary<string, IAccountDataStore>();
        static Dictionary<string, IServiceAccountDataLayer> accountDataLayerDictionary = new Dictionary<string, IServiceAccountDataLayer>();

        #region +++++ GetAccountProvider
        /// <summary>
        /// Returns null when nothing was added under this registration, because TryGetValue leaves
        /// the out value at its default.
        /// </summary>
        protected static IAccountDataStore GetAccountDataStore(string registration)
        {
            IAccountDataStore dataStore = null;
            accountDataStoreDictionary.TryGetValue(registration, out dataStore);
            return dataStore;
        }
        #endregion

        #region +++++ AddAccountProvider
        /// <summary>
        /// Fügt einen AccountProvider dem statischen Dictionary hinzu.
        /// </summary>
        /// <param name="accountDataStore">Der hinzuzufügende AccountProvider.</param>
        protected static void AddAccountDataStore(IAccountDataStore accountDataStore)
        {
            if (accountDataStoreDictionary.TryGetValue(accountDataStore.Registration, out IAccountDataStore _) == false)
            {
                accountDataStoreDictionary.Add(accountDataStore.Registration, accountDataStore);
            }
        }
        #endregion

        public CachedAccountObjectService(IAccountDataStore accountDataStore)
            : base(accountDataStore)
        {
        }

        #region +++++ GetUserDataLayer
        /// <summary>
        /// Returns null when no layer is stored for the resolved registration. The registration
        /// comes from one of two sources. If the impersonation setting is on and the Windows token
        /// allows impersonation, the caller is impersonated and its account info is fetched from
        /// the cloud environment. Otherwise the registration of the service instance serving the
        /// current operation is used.
        /// </summary>
        protected static IServiceAccountDataLayer GetAccountDataLayer()
        {
            IServiceAccountDataLayer datalayer = null;
            lock (accountDataLayerDictionary)
            {
                IAccountInfo accountInfo = null;
                // The && short-circuits, so the security context is only read when the setting is
                // on. TokenImpersonationLevel orders None, Anonymous, Identification,
                // Impersonation, Delegation, so a caller at Identification level takes the else
                // branch.
                if (new sytevel.Config.Service.Core.Xpo.Settings().UseImpersonationWhenAvailable && ServiceSecurityContext.Current.WindowsIdentity.ImpersonationLevel >= System.Security.Principal.TokenImpersonationLevel.Impersonation)
                {
                    // The impersonation lasts only for this using block, so both the account
                    // lookup and the dictionary read run under the caller's Windows identity.
                    using (ServiceSecurityContext.Current.WindowsIdentity.Impersonate())
                    {
                        accountInfo = CloudService.CurrentEnvironment.GetAccountInfo(CloudService.CurrentUserInfo.Current.Registration);
                        if (accountDataLayerDictionary.TryGetValue(accountInfo.Registration, out datalayer))
                        {
                            // Throws when the layer stored under this key reports a different
                            // Registration, so a layer is only returned for its own account.
                            ExceptionFactory.ThrowIf(datalayer.Registration.Equals(accountInfo.Registration) == false, "Der Zugriff auf den Datenbanklayer vom Typ '{0}' für den Account '{1}' wurde verweigert.", datalayer.GetType(), accountInfo.Registration);
                        }
                    }
                }
                else
                {
                    IServiceBase _instance = System.ServiceModel.OperationContext.Current.InstanceContext.GetServiceInstance() as IServiceBase;
                    string accountInfo_Registration = _instance.Registration;
                    logger.Debug("use DataService Rights for serial='{0}'", _instance.Registration);
                    if (accountDataLayerDictionary.TryGetValue(accountInfo_Registration, out datalayer))
                    {
                        ExceptionFactory.ThrowIf(datalayer.Registration.Equals(accountInfo_Registration) == false, "Der Zugriff auf den Datenbanklayer vom Typ '{0}' für den Account '{1}' wurde verweigert.", datalayer.GetType(), accountInfo_Registration);
                    }
                }
            }
            return datalayer;
        }
        #endregion

        #region +++++ SetUserDataLayer
        /// <summary>
        /// Rejects null before taking the lock, then stores the layer under its own Registration
        /// unless one is already there. The argument is returned in both cases, so after a
        /// duplicate call the caller holds its own layer while the dictionary keeps the earlier
        /// one.
        /// </summary>
        protected static IServiceAccountDataLayer SetAccountDataLayer(IServiceAccountDataLayer datalayer)
        {
            ExceptionFactory.ThrowIfArgumentIsNull(datalayer, "datalayer", "Der Wert für den Datenbanklayer darf nicht leer sein.");
            lock (accountDataLayerDictionary)
            {
                IServiceAccountDataLayer dataLayer = null;
                if (accountDataLayerDictionary.TryGetValue(datalayer.Registration, out dataLayer) == false)
                {
                    accountDataLayerDictionary.Add(datalayer.Registration, datalayer);
                }
            }
            return datalayer;
        }
        #endregion
    }
}
