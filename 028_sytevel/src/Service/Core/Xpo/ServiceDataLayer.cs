/*
 * A thread-safe XPO data layer bound to one cached object service. Each new instance registers the
 * full-text search functions again while it is being constructed.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using NLog;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Search;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;

namespace sytevel.Service.Core.Xpo
{
   /// <summary>
   /// DataLayer zur Verwendung im DataService Dienst
   /// </summary>
   public class ServiceDataLayer : ThreadSafeDataLayer, IServiceDataLayer
   {
      #region member
      private static Logger logger = LogManager.GetCurrentClassLogger();
      #endregion

      #region ctor
      public ServiceDataLayer(ICachedObjectService service, XPDictionary dictionary, IDataStore provider)
         : base(dictionary, provider)
      {
         this.Service = service;

         // This runs on every construction, so the functions are available before this layer
         // serves its first query.
         FullTextSearch.RegisterFunctions();
      }
      #endregion

      #region properties
      public ICachedObjectService Service { get; private set; }
      #endregion

      #region methods
      public TService GetService<TService>() where TService : class, ICachedObjectService
      {
         // The as cast returns null, rather than throwing, when the stored service is not a
         // TService.
         return this.Service as TService;
      }
      #endregion
   }
}
