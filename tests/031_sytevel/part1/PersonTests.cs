using System;
using DevExpress.Xpo;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Common.SYREVAN.Daten.Stammdaten.Enumerationen;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;
using Xunit;

namespace sytevel.Tests.TZalravia.Part1
{
    public class PersonTests : IDisposable
    {
        private readonly PracticeDatabase database = new PracticeDatabase();

        public void Dispose() => database.Dispose();

        [Fact]
        public void A_patient_read_as_person_maps_gender_and_birthday_and_the_salutation_follows_the_gender()
        {
            database.Insert<Patient>("000100000070", ("Lastname", "Muster"), ("Sex", (int)Sex.Male), ("Birthday", new DateTime(1980, 5, 17)), ("Insurance", "101234567"));

            using (var unitOfWork = new UnitOfWork(database.DataLayer))
            {
                var patient = unitOfWork.GetObjectByKey<Patient>("000100000070");
                var person = (IPatient)patient;
                Assert.Equal("Muster", person.Nachname);
                Assert.Equal(Geschlecht.Maennlich, person.Geschlecht);
                Assert.Equal(new DateTime(1980, 5, 17), person.Geburtstag);
                Assert.Equal("101234567", person.Kostentraegerkennung);

                patient.AdressSalutation = AdressSalutation.Male;
                person.Geschlecht = Geschlecht.Weiblich;
                Assert.Equal(Sex.Female, patient.Sex);
                Assert.Equal(AdressSalutation.Female, patient.AdressSalutation);

                person.Geschlecht = Geschlecht.Divers;
                Assert.Equal(AdressSalutation.None, patient.AdressSalutation);
            }
        }
    }
}
