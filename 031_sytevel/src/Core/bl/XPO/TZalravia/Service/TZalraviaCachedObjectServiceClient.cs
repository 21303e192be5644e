using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net.Security;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;

using sytevel.Common.Core;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Core.bl.XPO.TZalravia.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Service
{
	/// <summary>
	/// The TZalravia corecache object service channel template class.
	/// </summary>
	/// <typeparam name="TContract">The TZalravia object service type.</typeparam>
	public class TZalraviaCachedObjectServiceClient<TContract> : CachedObjectServiceClient<TContract> where TContract : class, ITZalraviaCachedObjectService
	{
		#region methods

		/// <summary>
		/// The client builds its metadata from the assembly that holds DBEntity, so the persistent
		/// classes must live in that same assembly for the client and the service to agree.
		/// </summary>
		protected override XPDictionary GetDictionary()
		{
			return TZalraviaDataLayer.GetDictionary(new Assembly[] { typeof(DB.DBEntity).Assembly });
		}

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the TZalravia corecache object service channel template class.
		/// </summary>
		/// <param name="confName">The endpoint name.</param>
		public TZalraviaCachedObjectServiceClient(string confName) : base(confName)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the TZalravia corecache object service channel template class.
		/// </summary>
		/// <param name="binding">The binding.</param>
		/// <param name="remoteAddress">The remote address.</param>
		public TZalraviaCachedObjectServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}
		
		#endregion
	}
}
