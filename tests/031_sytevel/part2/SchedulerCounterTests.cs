using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// Patient and appointment codes of a location database: twelve digits, one step per code.
    /// </summary>
    public class SchedulerCounterTests
    {
        [Fact]
        public void Each_call_hands_out_the_next_code()
        {
            var layer = new ThreadSafeDataLayer(new ReflectionDictionary(), new InMemoryDataStore(AutoCreateOption.DatabaseAndSchema));
            using (var unitOfWork = new UnitOfWork(layer))
            {
                var preferences = new Preferences(unitOfWork) { PatientCounter = 41, PlanningCounter = 999999999998 };
                unitOfWork.CommitChanges();

                Assert.Equal("000000000042", preferences.GetNextPatientCode());
                Assert.Equal("000000000043", preferences.GetNextPatientCode());
                Assert.Equal("999999999999", preferences.GetNextPlanningCode());
                Assert.Equal("000000000000", preferences.GetNextPlanningCode());
            }
        }
    }
}
