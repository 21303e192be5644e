using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;

namespace sytevel.Service.Core.Xpo.Service {
	public abstract partial class ObjectService {
		/// <summary>
		/// Keeps the data of the default service layer for the life of the process; the layer itself is
		/// released with the last session (see Dispose) and built again for the next one.
		/// </summary>
		private static readonly IDataStore serviceDataStore = new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema);

		/// <summary>
		/// The data layer of the calling session: the layer registered for the caller's account, else the
		/// layer of the service, which is created when none exists.
		/// </summary>
		public virtual IDBDataLayer DataLayer {
			get {
				IDBDataLayer dataLayer = GetAccountDataLayer();

				if (dataLayer == null) {
					lock (sessionDictionary) {
						dataLayer = GetServiceDataLayer() ?? SetServiceDataLayer(CreateServiceDataLayer());
					}
				}

				return dataLayer;
			}
		}

		/// <summary>
		/// Builds the layer of the service: an in-memory store with the persistent classes of the service's
		/// assembly (the assembly ExecuteAtServer takes its types from).
		/// </summary>
		protected virtual IDBDataLayer CreateServiceDataLayer() {
			return new InMemoryDataLayer(XPReflectionDictionary.GetDictionary(new[] { GetType().Assembly }), serviceDataStore);
		}
	}
}
