using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Common;
using sytevel.Common.Core.Feiertage.Enumerations;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Tests.CommonCore.Model;
using Xunit;

namespace sytevel.Tests.CommonCore
{
    public class EntityTests
    {
        private static IDBDataLayer NewDataLayer() =>
            InMemoryConnectionHelper.GetInMemoryDataLayer(new[] { typeof(Kunde) }, AutoCreateOption.DatabaseAndSchema);

        [Fact]
        public void Entity_lifecycle_with_hooks_validation_commit_reload_and_delete()
        {
            var dataLayer = NewDataLayer();
            string identity;

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var kunde = unitOfWork.CreateEntity<Kunde>();
                Assert.Equal(32, kunde.Identity.Length);
                Assert.True(kunde.IsNewObject);
                Assert.True(((INotifyDataErrorInfo)kunde).HasErrors);

                kunde.Name = "Muster";
                kunde.Ort = "Berlin";
                kunde.Land = Bundesland.Bayern;

                Assert.Equal(new[] { "->Muster" }, kunde.NameChanges);
                Assert.False(((INotifyDataErrorInfo)kunde).HasErrors);
                Assert.Same(kunde, unitOfWork.GetEntityByKey<Kunde>(kunde.Identity));

                unitOfWork.CommitChanges();
                identity = kunde.Identity;
                Assert.False(kunde.IsNewObject);
            }

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                var kunde = unitOfWork.GetEntityByKey<Kunde>(identity);
                Assert.Equal("Muster", kunde.Name);
                Assert.Equal(Bundesland.Bayern, kunde.Land);
                Assert.Empty(kunde.NameChanges);
                Assert.Equal("Muster", kunde.ToString());

                kunde.Gesperrt = true;
                Assert.False(kunde.CanBeDeleted());
                Assert.Throws<DeletionRuleException>(() => kunde.QueryDelete());

                kunde.Gesperrt = false;
                kunde.QueryDelete();
                kunde.Delete();
                unitOfWork.CommitChanges();
            }

            using (var unitOfWork = new XPUnitOfWork(dataLayer))
            {
                Assert.Null(unitOfWork.GetEntityByKey<Kunde>(identity));
            }
        }

        [Fact]
        public void Invalid_entities_are_not_saved()
        {
            using (var unitOfWork = new XPUnitOfWork(NewDataLayer()))
            {
                var kunde = new Kunde(unitOfWork);
                Assert.Throws<InvalidOperationException>(() => kunde.Validate());

                kunde.Name = "Muster";
                kunde.Anzahl = 101;
                Assert.Throws<ValidationRuleException>(() => kunde.Validate());

                kunde.Anzahl = -1;
                var exception = Assert.Throws<InvalidOperationException>(() => kunde.Validate());
                Assert.Contains("Die Anzahl darf nicht negativ sein.", exception.Message);

                kunde.Anzahl = 1;
                kunde.Validate();

                kunde.Name = null;
                Assert.Throws<InvalidOperationException>(() => unitOfWork.CommitChanges());
            }
        }

        [Fact]
        public void Attribute_validation_reports_through_INotifyDataErrorInfo()
        {
            using (var unitOfWork = new XPUnitOfWork(NewDataLayer()))
            {
                var kunde = new Kunde(unitOfWork);
                var changed = new List<string>();
                kunde.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

                Assert.Equal(new[] { "ErrorType=Warning;ErrorMessage=Bitte geben Sie einen Namen oder eine Firma an." }, kunde.GetErrors(nameof(Kunde.Name)).Cast<string>());

                kunde.Plz = "1011";
                Assert.Equal(new[] { "ErrorType=Critical;ErrorMessage=Die Postleitzahl '1011' ist ungültig." }, kunde.GetErrors(nameof(Kunde.Plz)).Cast<string>());
                Assert.False(kunde.IsPropertyValid(nameof(Kunde.Plz)));

                kunde.Plz = "10115";
                Assert.Empty(kunde.GetErrors(nameof(Kunde.Plz)).Cast<string>());

                kunde.Firma = "Muster GmbH";
                Assert.Empty(kunde.GetErrors(nameof(Kunde.Name)).Cast<string>());
                Assert.False(((INotifyDataErrorInfo)kunde).HasErrors);
                Assert.Equal(new[] { "Plz", "Plz", "Name" }, changed);
            }
        }

        [Theory]
        [InlineData("10115", true)]
        [InlineData("", true)]
        [InlineData("101150", false)]
        [InlineData("1011a", false)]
        public void Postcode_must_match_the_whole_expression(string plz, bool isValid)
        {
            using (var unitOfWork = new XPUnitOfWork(NewDataLayer()))
            {
                var kunde = new Kunde(unitOfWork) { Name = "Muster", Plz = plz };

                Assert.Equal(isValid, kunde.IsPropertyValid(nameof(Kunde.Plz)));
            }
        }

        [Fact]
        public void In_memory_data_layer_is_shared_by_units_of_work()
        {
            var dataLayer = InMemoryConnectionHelper.GetInMemoryDataLayer<Stammdatum, sytevel.Common.Core.Xpo.Attributes.InMemoryEntityAttribute>(AutoCreateOption.DatabaseAndSchema);

            using (var first = new XPUnitOfWork(dataLayer))
            {
                new Diagnose(first) { Code = "F32" };
                new Diagnose(first) { Code = "M54" };
                first.CommitChanges();
            }

            using (var second = new XPUnitOfWork(dataLayer))
            {
                Assert.Equal(new[] { "F32", "M54" }, new XPCollection<Diagnose>(second).Select(d => d.Code).OrderBy(c => c));
            }
        }

        [Fact]
        public void Entities_clone_into_another_session()
        {
            var dataLayer = NewDataLayer();
            using (var source = new XPUnitOfWork(dataLayer))
            using (var target = new XPUnitOfWork(dataLayer))
            {
                var kunde = new Kunde(source) { Name = "Muster", Ort = "Berlin", Anzahl = 3 };

                var copy = kunde.Clone(target);
                Assert.Same(target, copy.Session);
                Assert.Equal(new[] { "Muster", "Berlin" }, new[] { copy.Name, copy.Ort });
                Assert.Equal(3, copy.Anzahl);
                Assert.NotEqual(kunde.Identity, copy.Identity);
                Assert.Equal(kunde.Identity, kunde.Clone(target, cloneKey: true).Identity);

                Assert.Equal(new[] { nameof(Kunde.Name) }, kunde.GetFullTextSearchProperties().Select(m => m.Name));
                Assert.False(kunde.CanBeReloaded());

                var collection = kunde.GetCollection();
                collection.BaseAdd(copy);
                Assert.Equal(1, collection.Count);
            }
        }
    }
}
