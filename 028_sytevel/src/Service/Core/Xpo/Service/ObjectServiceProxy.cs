/*
 * Each call to GetObjectLayer wraps a new unit of work from the current session's data layer in a
 * SerializableObjectLayer.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace sytevel.Service.Core.Xpo.Service {
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ObjectServiceProxy : SerializableObjectLayerProxyBase {
		protected override SerializableObjectLayer GetObjectLayer() {
			return new SerializableObjectLayer(ObjectService.GetSessionUnitOfWork(), true);
		}
	}
}
