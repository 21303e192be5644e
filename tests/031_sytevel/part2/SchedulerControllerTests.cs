using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using sytevel.Core.bl.XPO.TZalravia.SH;
using sytevel.Core.bl.XPO.TZalravia.SH.Enumerations;
using sytevel.Service.Core.Xpo.Ads;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// The external scheduler program (XMIG/XTOP/XBASE.EXE) is started by SchedulerController.Run,
    /// which first asks the practice data layer for the location and the program folder
    /// (SH/SchedulerController.cs:103); that layer opens only with the hidden ADS accounts, so Run
    /// and the copy of the patient into the location database stop there. A running program is
    /// told which object it works on through a semaphore row per workstation and program code in
    /// the location database.
    /// </summary>
    public class SchedulerControllerTests
    {
        [Fact]
        public void A_semaphore_entry_is_set_once_per_workstation_and_program_and_then_changed()
        {
            using (var database = new PracticeDatabase())
            {
                // The location database is opened as the practice data layer opens each location.
                IDataStore provider = AdsConnectionHelper.GetAdsProvider(database.ConnectionString, AutoCreateOption.DatabaseAndSchema, out IDisposable[] disposables);
                using (var location = new LocationDataLayer(null, "XMIG", "XMIG", database.Folder, provider, disposables))
                {
                    location.SetSemaphore("PC1_710", "000100000801");
                    location.SetSemaphore("PC1_710", "000100000802");
                    location.ChangeSemaphore("PC1_710", "000100000803");

                    Assert.Throws<InvalidOperationException>(() => location.ChangeSemaphore("PC2_710", "000100000804"));
                    using (var unitOfWork = new UnitOfWork(location))
                    {
                        var entry = Assert.Single(new XPQuery<Semaphore>(unitOfWork).ToList());
                        Assert.Equal("PC1_710", entry.SemaphoreEntry);
                        Assert.Equal("000100000803", entry.ObjectCode);
                    }
                }
            }
        }

        /// <summary>
        /// The six blocking times of a patient are stored as 5-character slots in one column; an
        /// empty slot before a filled one keeps its place.
        /// </summary>
        [Fact]
        public void A_patient_keeps_an_empty_blocking_slot_in_the_location_database()
        {
            using (var database = new PracticeDatabase())
            {
                IDataStore provider = AdsConnectionHelper.GetAdsProvider(database.ConnectionString, AutoCreateOption.DatabaseAndSchema, out IDisposable[] disposables);
                using (var location = new LocationDataLayer(null, "XMIG", "XMIG", database.Folder, provider, disposables))
                {
                    using (var unitOfWork = new UnitOfWork(location))
                    {
                        new Preferences(unitOfWork) { PatientCounter = 41 };
                        unitOfWork.CommitChanges();
                        new SchedulingCase(unitOfWork) { UOID = "000100000821", BlockingTime1 = "08:00", BlockingTime3 = "14:00" };
                        unitOfWork.CommitChanges();
                    }
                    using (var unitOfWork = new UnitOfWork(location))
                    {
                        var patient = new XPQuery<SchedulingCase>(unitOfWork).Single(c => c.UOID == "000100000821");
                        Assert.Equal(new[] { "08:00", "     ", "14:00", "" }, new[] { patient.BlockingTime1, patient.BlockingTime2, patient.BlockingTime3, patient.BlockingTime4 });
                    }
                }
            }
        }

        [Fact]
        public void A_case_change_reaches_only_a_running_scheduler_program()
        {
            using (var controller = new SchedulerController())
            {
                controller.Change("XMIG", ProgramCodes.WithOrWithoutInvoiceCase, 51, "000100000811");

                Assert.False(controller.IsActive());
            }
        }
    }
}
