using System;
using Advantage.Data.Provider;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Moq;
using sytevel.Common.Core.CloudService.Interfaces;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Service.Core.Xpo.Ads;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    public class DataLayerTests
    {
        /// <summary>
        /// The data layer's class registry (GetClassType/GetObjectType) keys the entity classes by
        /// the object type their class ID gives in base 36; the class ID column holds 8 characters.
        /// </summary>
        [Theory]
        [InlineData("CS1", 16561)]
        public void Class_IDs_are_the_object_types_in_base_36(string classID, int objectType)
        {
            Assert.Equal(objectType, DBObjectTypeAttribute.GetObjectTypeByClassID(classID));
            Assert.Equal(classID.PadLeft(8, '0'), DBObjectTypeAttribute.GetClassIDByObjectType(objectType));
        }

        /// <summary>
        /// The connection string for an account's TPBCL dictionary and the public data layer over the
        /// practice database: the provider is made and the class registry is built (a class ID given
        /// twice would fail there), then the location databases are opened with the hidden ADS
        /// accounts, which stay undecoded (SecurityHelper refuses). So does the licence table's count
        /// of seats held by other stations.
        /// </summary>
        [Fact]
        public void The_practice_data_layer_opens_up_to_the_hidden_ADS_accounts()
        {
            using (var database = new PracticeDatabase())
            {
                var settings = Mock.Of<IConfigurationSettings>(s => s.GetDatabaseDirectory() == database.Folder && s.GetDatabaseServerType() == 1);

                Assert.Throws<NotSupportedException>(() => TZalraviaConnectionHelper.GetConnectionString("12345", settings, AdsUserInfo.ADS_TPBCL_USERID));
                Assert.Throws<NotSupportedException>(() => TZalraviaConnectionHelper.GetTZalraviaPublicDataLayer("12345", settings, database.ConnectionString, AutoCreateOption.SchemaAlreadyExists));
                Assert.Throws<NotSupportedException>(() => AdsLicenceTable.GetAllocatedLicences(Mock.Of<IAccountInfo>(a => a.Registration == "12345" && a.ConfigurationSettings == settings)));
            }
        }

        [Theory]
        [InlineData("1234", "praxis", "folder", typeof(ArgumentException))]
        [InlineData("12345", "", "folder", typeof(ArgumentNullException))]
        [InlineData("12345", "praxis", "", typeof(ApplicationException))]
        public void A_connection_string_needs_a_registration_of_five_digits_a_user_and_a_database_folder(string registration, string userID, string folder, Type refusal)
        {
            var settings = Mock.Of<IConfigurationSettings>(s => s.GetDatabaseDirectory() == folder);

            Assert.IsType(refusal, Record.Exception(() => TZalraviaConnectionHelper.GetConnectionString(registration, settings, userID)));
        }

        /// <summary>
        /// Saving an entity keeps the columns the legacy program reads: for each reference the class
        /// ID of the referenced entity in "_&lt;name&gt;" (resolved back through the class registry)
        /// and for each set the entity's UOID with the set number in two hex digits.
        /// </summary>
        [Fact]
        public void Saving_writes_the_legacy_link_and_set_columns()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Company>("000100000010", ("UserKey", "PHY"));
                database.Insert<Patient>("000100000020", ("Lastname", "Muster"), ("Company", "000100000010"));

                using (var unitOfWork = new UnitOfWork(database.DataLayer))
                {
                    unitOfWork.GetObjectByKey<Patient>("000100000020").Firstname = "Anna";
                    unitOfWork.CommitChanges();
                }

                using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
                {
                    connection.Open();
                    using (AdsDataReader row = new AdsCommand("SELECT \"_Company\", \"_PriceGroup\", GROUPMEMBERSET, FOREIGNSYSTEMKEYSET, CHILDRENSET FROM DIMAIN WHERE UOID = '000100000020';", connection).ExecuteReader())
                    {
                        Assert.True(row.Read());
                        Assert.Equal(new object[] { "124", DBNull.Value, "00010000002000", "00010000002001", "00010000002002" }, new[] { row[0], row[1], row[2], row[3], row[4] });
                    }
                }
            }
        }

        /// <summary>
        /// Opening the practice data layer takes a workstation seat in _STATION before anything else:
        /// with every seat held by other stations it is refused; a free seat is claimed for the seat
        /// kind and the entries a crashed session left under its station code are removed. The
        /// account's licence gives no seat count here, so the licence table's own floor of one
        /// workstation applies. Then the opening stops at the hidden ADS accounts, so no UOID can
        /// be drawn from the seat.
        /// </summary>
        [Fact]
        public void Opening_takes_a_free_station_seat_clears_its_dirty_entries_and_is_refused_when_all_are_held()
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<Patient>("000101000001", ("Lastname", "Halb"), ("Station", "01"));
                database.Insert<Patient>("000100000002", ("Lastname", "Fertig"));
                var account = Mock.Of<IAccountInfo>(a => a.Registration == "12345" && a.LicenceInfo == Mock.Of<ILicenceInfo>());
                using (var connection = new AdsConnection(database.ConnectionString.ToUnsecureString()))
                {
                    connection.Open();
                    new AdsCommand("CREATE TABLE _STATION (COUNTER INTEGER, LICENCE INTEGER, DIRTY INTEGER, DIRTYLINK INTEGER);", connection).ExecuteNonQuery();
                    new AdsCommand("INSERT INTO _STATION VALUES (5, 0, 1, 0);", connection).ExecuteNonQuery();

                    using (AdsExtendedReader otherStation = new AdsCommand("SELECT * FROM _STATION;", connection).ExecuteExtendedReader())
                    {
                        otherStation.Read();
                        otherStation.LockRecord();
                        var refused = Assert.ThrowsAny<Exception>(() => TZalraviaConnectionHelper.GetTZalraviaDataLayer(account, database.ConnectionString, AutoCreateOption.SchemaAlreadyExists));
                        Assert.Contains("maximal 1 Benutzer", refused.Message);
                    }

                    Assert.Throws<NotSupportedException>(() => TZalraviaConnectionHelper.GetTZalraviaDataLayer(account, database.ConnectionString, AutoCreateOption.SchemaAlreadyExists));

                    using (AdsDataReader station = new AdsCommand("SELECT COUNTER, LICENCE, DIRTY FROM _STATION;", connection).ExecuteReader())
                    {
                        Assert.True(station.Read());
                        Assert.Equal(new[] { 5, (int)LicenceType.Concurrent, 0 }, new[] { station.GetInt32(0), station.GetInt32(1), station.GetInt32(2) });
                    }
                    Assert.Equal("000100000002", new AdsCommand("SELECT UOID FROM DIMAIN;", connection).ExecuteScalar());
                }
            }
        }
    }
}
