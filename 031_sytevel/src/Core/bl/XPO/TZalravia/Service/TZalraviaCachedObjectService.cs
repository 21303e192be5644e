/*
 * Builds the caching object service for the caller's account. The constructor gets its data store
 * from the current service security context. It reuses a registered store when the registration
 * number is valid; otherwise it opens a new ADS-backed store, configures in-list caching on it and
 * registers it.
 */
using System;
using System.ServiceModel;
using MD = DevExpress.Xpo.Metadata;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Data.Filtering;

using sytevel.Common.Core;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Service.Core.CloudService;
using sytevel.Service.Core.Xpo.Service;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Core.bl.XPO.TZalravia.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Service
{
	/// <summary>
	/// The TZalravia corecache object service.
	/// </summary>
	public class TZalraviaCachedObjectService : CachedAccountObjectService
	{
		#region methods

		private static IAccountDataStore GetAccountDataStore()
		{
			IAccountDataStore accountDataStore = null;
			var sessionData = Authenticate(ServiceSecurityContext.Current);
			// Only a valid registration number is looked up among existing stores. With an invalid
			// one, accountDataStore stays null and a new store is always built below.
			if (sessionData.Registration.IsValidRegistrationNo())
			{
				accountDataStore = GetAccountDataStore(sessionData.Registration);
			}

			// Also reached when the lookup for a valid registration found no store.
			if (accountDataStore == null)
			{
				var accountInfo = CurrentEnvironment.GetAccountInfo(sessionData.Registration);

				var adsUnitsAndFacilitiesConfigData = TZalraviaConnectionHelper.GetConnectionString(accountInfo.Registration, accountInfo.ConfigurationSettings, "<ENCRYPTED_ADS_PASSWORD>", false);
				IDisposable[] releasableProviderObjects;
				var dataStore = AdsConnectionHelper.GetAdsProvider(adsUnitsAndFacilitiesConfigData, AutoCreateOption.SchemaAlreadyExists, out releasableProviderObjects);
				var tpbclDataStore = new TZalraviaDataStore(accountInfo.Registration, dataStore, releasableProviderObjects);
				// Caching is configured before the store is registered and handed to the base
				// service.
				tpbclDataStore.Configure(new DataCacheConfiguration(DataCacheConfigurationCaching.InList));
				accountDataStore = tpbclDataStore;

				AddAccountDataStore(accountDataStore);
			}

			return accountDataStore;
		}

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the TZalravia caching object service.
		/// </summary>
		public TZalraviaCachedObjectService()
			: base(GetAccountDataStore())
		{
		}

		#endregion
	}
}
