using System.ServiceModel;
using System.ServiceModel.Channels;

using sytevel.Common.Core.Xpo.Service;
using sytevel.Client.Core.Xpo.Service;
using sytevel.Core.bl.XPO.TZalravia.Database;

namespace sytevel.Core.bl.XPO.TZalravia.Service
{
	/// <summary>
	/// The TZalravia object service host client class.
	/// </summary>
	public abstract class TZalraviaObjectServiceClient : TZalraviaObjectServiceClient<ITZalraviaObjectService>
	{
		#region ctor

		/// <summary>
        /// Initializes a new instance of the TZalravia object service host client class.
		/// </summary>
		/// <param name="confName">The endpoint name.</param>
		public TZalraviaObjectServiceClient(string confName) : base(confName)
		{
		}

		/// <summary>
		/// Initializes a new instance of the TZalravia object service host client class.
		/// </summary>
		/// <param name="binding">The binding.</param>
		/// <param name="remoteAddress">The remote address.</param>
		public TZalraviaObjectServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		#endregion
	}
}
