using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;
using Xunit;
using DBEntity = sytevel.Core.bl.XPO.TZalravia.DB.DBEntity;
using RegionKey = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.RegionKey;

namespace sytevel.Tests.TZalravia.Part1
{
    public class MasterDataTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public void Dispose() => database.Dispose();

        /// <summary>
        /// The lookup lists of companies, insurers, patients and doctors start empty and, once their
        /// filter is updated, list the active entries.
        /// </summary>
        [Fact]
        public void Lookup_contexts_list_the_active_entries_once_their_filter_is_updated()
        {
            database.Insert<Company>("000100000010", ("UserKey", "PHY"), ("IsInactive", false));
            database.Insert<Company>("000100000011", ("UserKey", "ALT"), ("IsInactive", true));
            database.Insert<Insurance>("000100000020", ("UserKey", "AOK"), ("IsInactive", false));
            database.Insert<Patient>("000100000030", ("Lastname", "Muster"), ("IsInactive", false));
            database.Insert<Patient>("000100000031", ("Lastname", "Fort"), ("IsInactive", true));
            database.Insert<MedicalDoctor>("000100000040", ("Lastname", "Arzt"), ("IsInactive", false));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                AssertLists(new CompanyContext(unitOfWork), "000100000010");
                AssertLists(new InsuranceContext(unitOfWork), "000100000020");
                AssertLists(new PatientContext(unitOfWork), "000100000030");
                AssertLists(new MedicalDoctorContext(unitOfWork), "000100000040");
            }
        }

        private static void AssertLists<T>(FilteredEntityContext<T> context, params string[] uoids) where T : DBEntity
        {
            Assert.Empty(context.GetEntities());
            context.UpdateFilter();
            Assert.Equal(uoids, context.GetEntities().Cast<T>().Select(e => e.UOID).ToArray());
        }

        /// <summary>
        /// The DI preferences check the profession against its association and the tariff region
        /// against the company's federal state (North Rhine-Westphalia also takes its parts).
        /// </summary>
        [Theory]
        [InlineData(SupplierKey.Krankengymnast_Physiotherapeut, AssociationType.IFK, "09", RegionKey.Bayern, "")]
        [InlineData(SupplierKey.Ergotherapeut, AssociationType.IFK, "09", RegionKey.Bayern, "SupplierKey")]
        [InlineData(SupplierKey.Krankengymnast_Physiotherapeut, AssociationType.ZVK, "05", RegionKey.Westfalen_Lippe, "")]
        [InlineData(SupplierKey.Krankengymnast_Physiotherapeut, AssociationType.ZVK, "09", RegionKey.Westfalen_Lippe, "RegionKey")]
        [InlineData(SupplierKey.None, AssociationType.None, "09", RegionKey.None, "SupplierKey RegionKey RegionKey")]
        public void Preferences_match_profession_with_association_and_region_with_state(SupplierKey supplier, AssociationType association, string province, RegionKey region, string errors)
        {
            database.Insert<Company>("000100000010", ("UserKey", "PHY"), ("ProvinceKey", province));
            database.Insert<Preferences>("000100000011", ("Company", "000100000010"));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var preferences = unitOfWork.GetObjectByKey<Preferences>("000100000011");
                preferences.SupplierKey = supplier;
                preferences.Association = association;
                preferences.RegionKey = region;

                var results = preferences.ValidateLegacy2(new ValidationContext(preferences));

                Assert.Equal(errors, string.Join(" ", results.SelectMany(r => r.MemberNames)));
            }
        }

        /// <summary>
        /// A key card belongs to one person: given to another, it is taken from its former holder
        /// at once, in the database.
        /// </summary>
        [Fact]
        public void A_key_card_given_to_another_person_is_taken_from_its_former_holder()
        {
            database.Insert<Patient>("000100000030", ("Lastname", "Alt"), ("PersistentKeyCard", "K-17"));
            database.Insert<Patient>("000100000031", ("Lastname", "Neu"));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                unitOfWork.GetObjectByKey<Patient>("000100000031").KeyCard = "K-17";
            }

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                Assert.Equal("", unitOfWork.GetObjectByKey<Patient>("000100000030").KeyCard);
            }
        }
    }
}
