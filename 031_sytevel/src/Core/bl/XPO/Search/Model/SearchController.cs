/*
 * Runs a surname search over _NoName records and returns the hits as display-only entities. The
 * query runs in its own short-lived unit of work on the default data layer. Each hit is copied
 * into a SearchResultEntity owned by the caller's unitOfWork, so the results remain usable after
 * that session is disposed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Xpo;
using DevExpress.Xpo.Providers;

namespace sytevel.Core.bl.XPO.Search.Model
{
    public class SearchController
    {
        public async Task<XPCollection<SearchResultEntity>> SearchAsync(UnitOfWork unitOfWork, Enumerations.SearchResultType searchResultType, string searchTerm)
        {
            // Does the same work as Search, moved onto a thread-pool thread.
            return await Task<XPCollection<SearchResultEntity>>.Run(() =>
            {
                return Search(unitOfWork, searchResultType, searchTerm);
            });
        }

        public XPCollection<SearchResultEntity> Search(UnitOfWork unitOfWork, Enumerations.SearchResultType searchResultType, string searchTerm)
        {
            // Loading is disabled, so the collection holds only the entities added below.
            var result = new XPCollection<SearchResultEntity>(unitOfWork, false);

            try
            {
                using (var session = new Common.Core.Xpo.XPUnitOfWork(Common.Core.Xpo.CurrentDatabase.GetDefaultDataLayer<TZalravia.Database.TZalraviaDataLayer>()))
                {
                    // Registered before the query whose Where clause calls FullTextSearch.Search.
                    Common.Core.Xpo.Search.FullTextSearch.RegisterFunctions();

                    foreach (var noname in new XPQuery<TZalravia.DI._NoName>(session).Where(noname => Common.Core.Xpo.Search.FullTextSearch.Search(noname.Lastname, searchTerm)))
                    {
                        var searchResultEntity = new SearchResultEntity(unitOfWork, noname);

                        result.Add(searchResultEntity);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }
    }
}
