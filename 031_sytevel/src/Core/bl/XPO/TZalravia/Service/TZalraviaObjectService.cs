using System.ServiceModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Service.Core.Xpo.Service;

namespace sytevel.Core.bl.XPO.TZalravia.Service
{
	/// <summary>
	/// The TZalravia object service.
	/// </summary>
	public class TZalraviaObjectService : ObjectService, ITZalraviaObjectService
	{
		/// <summary>
		/// All object access comes from ObjectService; this class only binds it to the
		/// ITZalraviaObjectService contract.
		/// </summary>
		public TZalraviaObjectService()
		{
		}
	}
}
