using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Tests.CommonCore.Model;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class ContextTests
    {
        private static IDBDataLayer FilledDataLayer()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(Kunde) }, AutoCreateOption.DatabaseAndSchema);
            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                new Kunde(unitOfWork) { Name = "Alt", Ort = "Berlin" };
                new Kunde(unitOfWork) { Name = "Zeta", Ort = "Berlin", Gesperrt = true };
                new Kunde(unitOfWork) { Name = "Mitte", Ort = "Hamburg" };
                new Kunde(unitOfWork) { Name = "Ehemals", Ort = "Berlin", IsInactive = true };
                unitOfWork.CommitChanges();
            }

            return dataLayer;
        }

        private static string[] Names(IEntityContext context) => context.GetEntities().Cast<Kunde>().Select(k => k.Name).ToArray();

        [Fact]
        public void Entity_context_lists_sorted_and_hides_inactive_rows()
        {
            using (var unitOfWork = new XPUnitOfWork(FilledDataLayer()))
            {
                var context = new KundeContext(unitOfWork);
                Assert.Equal(typeof(KundeContext).FullName, context.Identity);
                Assert.Equal(new[] { "Zeta", "Alt", "Mitte" }, Names(context));

                context.FilterCriteria = CriteriaOperator.Parse("Ort = ?", "Berlin");
                Assert.Equal(new[] { "Zeta", "Alt" }, Names(context));
            }
        }

        [Fact]
        public void Filtered_context_follows_its_source_entity()
        {
            using (var unitOfWork = new XPUnitOfWork(FilledDataLayer()))
            {
                var hamburg = new XPQuery<Kunde>(unitOfWork).Single(k => k.Name == "Mitte");
                var context = new NachbarContext(unitOfWork);

                context.ContextSourceEntity = hamburg;

                Assert.Equal(new[] { "Mitte" }, Names(context));
            }
        }

        [Fact]
        public void Non_persistent_context_filters_its_list_in_memory()
        {
            using (var unitOfWork = new XPUnitOfWork(FilledDataLayer()))
            {
                var context = new KundenListeContext(unitOfWork);
                Assert.Equal(4, context.GetEntities().Count);

                context.FilterCriteria = CriteriaOperator.Parse("Gesperrt = ? AND Ort = ?", true, "Berlin");

                Assert.Equal(new[] { "Zeta" }, Names(context));
            }
        }

        [Fact]
        public void Context_entity_is_found_by_value_through_the_session_context()
        {
            using (var unitOfWork = new XPUnitOfWork(FilledDataLayer()))
            {
                var kunde = new Kunde(unitOfWork) { Name = "Neu" };

                var vermittler = (Kunde)kunde.GetContextEntityByValue(nameof(Kunde.Vermittler), nameof(Kunde.Name), "Mitte");

                Assert.Equal("Hamburg", vermittler.Ort);
                Assert.Same(unitOfWork.GetEntityContext(typeof(KundeContext)), unitOfWork.GetEntityContext(typeof(KundeContext)));
            }
        }
    }
}
