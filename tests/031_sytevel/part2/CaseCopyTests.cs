using System;
using System.Reflection;
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Tests.TZalravia.Part1;
using Xunit;

namespace sytevel.Tests.TZalravia.Part2
{
    /// <summary>
    /// The legacy program's string calls on a case: services and treatment records added from
    /// ';'-separated arguments, splitting a case.
    /// </summary>
    public class CaseCopyTests
    {
        /// <summary>
        /// The legacy program calls the methods by name (as the object service's ExecuteAtServer
        /// does); arguments it cannot use, a split of an invoiced case or one without a cutoff date
        /// are refused before anything is created.
        /// </summary>
        [Theory]
        [InlineData("AddLeistungsvorlageFromTZalravia", "KG;10", Flowstate.Not_Cleared, "Die Argumente 'KG;10' sind ungültig.")]
        [InlineData("AddLeistungsvorlageFromTZalravia", "KG;zehn;1;1;0", Flowstate.Not_Cleared, "Der Wert 'zehn' ist für die Menge nicht gültig.")]
        [InlineData("AddEinzelfallnachweisFromTZalravia", "000100000699;;2024-03-05;", Flowstate.Not_Cleared, "keine Leistung mit der Identität '000100000699'")]
        [InlineData("AddEinzelfallnachweisFromTZalravia", ";;05.03.2024;", Flowstate.Not_Cleared, "Der Wert '05.03.2024' ist kein gültiges Datum.")]
        [InlineData("AddEinzelfallnachweisFromTZalravia", ";;2024-03-05;", Flowstate.Not_Cleared, "Es können keine weiteren Einzelfallnachweise zugeordnet werden.")]
        [InlineData("AufteilenFromTZalravia", "2024-03-10;false", Flowstate.Invoiced, "wurde bereits abgerechenet")]
        [InlineData("AufteilenFromTZalravia", "0000-00-00;false", Flowstate.Not_Cleared, "Bitte geben Sie einen Stichtag an")]
        public void Legacy_call_is_refused(string command, string arguments, Flowstate flowstate, string message)
        {
            using (var database = new PracticeDatabase())
            {
                database.Insert<SimpleTransitCase>("000100000601", ("Flowstate", (int)flowstate));

                using (var unitOfWork = new XPUnitOfWork(database.DataLayer))
                {
                    var invoiceCase = unitOfWork.GetObjectByKey<SimpleTransitCase>("000100000601");

                    var refused = Assert.Throws<TargetInvocationException>(() =>
                        invoiceCase.GetType().InvokeMember(command, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, invoiceCase, new object[] { arguments }));
                    Assert.Contains(message, refused.InnerException.Message);
                }
            }
        }
    }
}
