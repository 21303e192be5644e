/*
 * A service data layer that also stores a registration string given at construction. The service,
 * dictionary and store go unchanged to ServiceDataLayer, which also registers the full-text search
 * functions.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Service.Core.Xpo
{
   /// <summary>
   /// DataLayer zur Verwendung im DataServiceAccount Dienst
   /// </summary>
   public class ServiceAccountDataLayer : ServiceDataLayer, IServiceAccountDataLayer
   {
      #region ctor
      public ServiceAccountDataLayer(string registration, ICachedObjectService service, XPDictionary dictionary, IDataStore provider)
         : base(service, dictionary, provider)
      {
         this.Registration = registration;
      }
      #endregion

      #region properties
      /// <summary>
      /// The value is set only in the constructor.
      /// </summary>
      public string Registration { get; private set; }
      #endregion
   }
}
