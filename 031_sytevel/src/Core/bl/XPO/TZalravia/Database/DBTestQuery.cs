/*
 * Runs a fixed series of XPO queries over invoice cases and their companies. Each step opens its
 * own UnitOfWork, so no loaded objects are shared between steps. The first step times a full load
 * of every _InvoiceCase and logs the elapsed time. The other steps run their results to a list and
 * then discard them. Execute calls PerformanceTest, TestQueries and TestChecklistQuery in that
 * order. An exception in any step propagates and stops the steps after it. The checklist step
 * reads two properties: InstitutionNo picks the invoice company, and DeadlineDate picks the
 * clearing date.
 */
using DevExpress.Xpo;
using sytevel.Common.Core;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using System;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.Database {
    public class DBTestQuery {
        public DBTestQuery() {
            // Starts at today's date at midnight; the checklist step derives a date from the data
            // only when this is null.
            DeadlineDate = DateTime.Today;
            // Compared with Company.InstitutionNo in every checklist filter, through either the
            // invoice's company or the case's own company.
            InstitutionNo = "991234561";
        }

        public DateTime? DeadlineDate { get; private set; }

        public String InstitutionNo { get; private set; }

        public void Execute() {
            try {
                PerformanceTest();

                TestQueries();

                //CheckList
                TestChecklistQuery();
            }
            catch (Exception) {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        private void PerformanceTest() {
            try {

                DateTime start = DateTime.Now;

                using (var uow = new UnitOfWork()) {

                    var invoiceCasesFromUow = new XPQuery<_InvoiceCase>(uow).ToList();

                }
                // Covers creating the unit of work, loading every case and disposing the unit of
                // work. For example, 1.25 seconds is logged as 00:00:01.2500000.
                TimeSpan elapsed = DateTime.Now - start;
                Logging.Write($"Time to catch all InvoiceCases: {elapsed}", LoggingSeverity.Error);


            }
            catch (Exception) {
                throw;
            }
        }

        private void TestQueries() {
            try {
                using (var uow = new UnitOfWork()) {

                    //Queries
                    var queryDefaultCompany = new XPQuery<Company>(uow);
                    // Neither company query runs here; both are used inside the invoice-case
                    // filter below.
                    IQueryable<Company> queryCompanies1 = queryDefaultCompany.Where(c => c.UserKey == "PHY" || c.UserKey == "RSV");
                    IQueryable<Company> queryCompanies2 = queryDefaultCompany.Where(c => c.UserKey == "LOG");
                    var defaultCompany = Company.GetDefaultCompany(uow, true);

                    var invoiceCases = new XPQuery<_InvoiceCase>(uow);
                    // The results are not kept; only the query execution itself matters.
                    invoiceCases.Where(ic => queryCompanies1.Contains(ic.Company) || queryCompanies2.Contains(ic.Company) || ic.Company == defaultCompany).ToList();
                    invoiceCases.Where(ic => ic.Company == defaultCompany).ToList();

                    // FirstOrDefault gives null when no case has this key, so the collection
                    // access below is guarded.
                    var invoiceCase = invoiceCases.Where(ic => ic.UserKey == "000755").FirstOrDefault();
                    if (invoiceCase != null) {
                        var lvs = invoiceCase.Leistungsvorlagen.Where(i => i.Leistung.UserKey == "PKG").ToList();
                    }
                }
            }
            catch (Exception) {
                throw;
            }
        }

        private void TestChecklistQuery() {
            try {
                using (var uow = new UnitOfWork()) {
                    var invoiceCases = new XPQuery<_InvoiceCase>(uow);

                    //Queries
                    var invoiceCasesBooked = invoiceCases.Where(invoiceCase => invoiceCase.IsYouCASH == true && invoiceCase.Pocket == null && invoiceCase.Flowstate == IC.Enumerations.Flowstate.Invoiced && invoiceCase.Invoice.Company.InstitutionNo == this.InstitutionNo && invoiceCase.Invoice.ClearingDate != null);
                    var invoiceCasesBooked2 = from invoiceCase in invoiceCases where invoiceCase.IsYouCASH == true && invoiceCase.Pocket != null && invoiceCase.Flowstate == IC.Enumerations.Flowstate.Invoiced && invoiceCase.Invoice.Company.InstitutionNo == this.InstitutionNo && invoiceCase.Invoice.ClearingDate != null select invoiceCase;

                    // With the date taken from the first case in the union, both of the next
                    // queries match that date. If nothing matches, DeadlineDate stays null and
                    // those filters compare ClearingDate with null.
                    if (DeadlineDate == null) {
                        var ics = invoiceCasesBooked.Union(invoiceCasesBooked2);
                        if (ics.Count() > 0) {
                            var ic = ics.First();
                            DeadlineDate = ic.Invoice.ClearingDate;
                        }
                    }

                    // Same filters as above, narrowed to the deadline. With DeadlineDate set to
                    // today, only cases whose invoice cleared at today's midnight match.
                    var invoiceCasesBooked1 = invoiceCases.Where(invoiceCase => invoiceCase.IsYouCASH == true && invoiceCase.Pocket == null && invoiceCase.Flowstate == IC.Enumerations.Flowstate.Invoiced && invoiceCase.Invoice.Company.InstitutionNo == this.InstitutionNo && invoiceCase.Invoice.ClearingDate == this.DeadlineDate);
                    var invoiceCasesBooked3 = invoiceCases.Where(invoiceCase => invoiceCase.IsYouCASH == true && invoiceCase.Pocket != null && invoiceCase.Flowstate == IC.Enumerations.Flowstate.Invoiced && invoiceCase.Invoice.Company.InstitutionNo == this.InstitutionNo && invoiceCase.Invoice.ClearingDate == this.DeadlineDate);


                    //Union
                    IQueryable<_InvoiceCase> invoiceCasesBooked1_Result = null;
                    IQueryable<_InvoiceCase> invoiceCasesBooked3_Result = null;
                    // Each Count() is its own database query. If invoiceCasesBooked is empty, the
                    // result stays null even when invoiceCasesBooked1 has rows.
                    if (invoiceCasesBooked1.Count() > 0 && invoiceCasesBooked.Count() > 0) {
                        invoiceCasesBooked1_Result = invoiceCasesBooked.Union(invoiceCasesBooked1);
                    }
                    else if (invoiceCasesBooked.Count() > 0) {
                        invoiceCasesBooked1_Result = invoiceCasesBooked;
                    }

                    if (invoiceCasesBooked3.Count() > 0 && invoiceCasesBooked2.Count() > 0) {
                        invoiceCasesBooked3_Result = invoiceCasesBooked2.Union(invoiceCasesBooked3);
                    }
                    else if (invoiceCasesBooked2.Count() > 0) {
                        invoiceCasesBooked3_Result = invoiceCasesBooked2;
                    }


                    IQueryable<_InvoiceCase> invoiceCasesBooked1_Result2 = null;
                    IQueryable<_InvoiceCase> invoiceCasesBooked3_Result2 = null;
                    if (invoiceCasesBooked1_Result != null) {
                        // Cases without a Pocket are ordered by invoice key, then record number;
                        // cases with a Pocket are first ordered by the invoice's pocket key.
                        invoiceCasesBooked1_Result2 = invoiceCasesBooked1_Result.OrderBy(invoiceCase => invoiceCase.Invoice.UserKey).ThenBy(invoiceCase => invoiceCase.RecordNo);
                    }

                    if (invoiceCasesBooked3_Result != null) {
                        invoiceCasesBooked3_Result2 = invoiceCasesBooked3_Result.OrderBy(invoiceCase => invoiceCase.Invoice.Pocket.UserKey).ThenBy(invoiceCase => invoiceCase.Invoice.UserKey).ThenBy(invoiceCase => invoiceCase.RecordNo);
                    }

                    IQueryable<_InvoiceCase> invoicCases_Result = null;
                    // If both ordered queries are null, the result stays null and nothing is
                    // loaded.
                    if (invoiceCasesBooked1_Result2 != null && invoiceCasesBooked3_Result2 != null) {
                        invoicCases_Result = invoiceCasesBooked1_Result2.Union(invoiceCasesBooked3_Result2);
                    }
                    else if (invoiceCasesBooked1_Result2 != null && invoiceCasesBooked3_Result2 == null) {
                        invoicCases_Result = invoiceCasesBooked1_Result2;
                    }
                    else if (invoiceCasesBooked1_Result2 == null && invoiceCasesBooked3_Result2 != null) {
                        invoicCases_Result = invoiceCasesBooked3_Result2;
                    }

                    if (invoicCases_Result != null) {
                        // Loads the listed references for the selected cases together, so the
                        // following ToList does not fetch them one object at a time.
                        uow.PreFetch(invoicCases_Result, "Pocket", "Company", "Invoice", "Patient", "Invoice.Pocket", "Invoice.Company");
                        invoicCases_Result.ToList();
                    }



                    //queries
                    var invoiceCasesYoucashToClear = invoiceCases.Where(invoicecase => invoicecase.Company.InstitutionNo == this.InstitutionNo && invoicecase.Flowstate == IC.Enumerations.Flowstate.Invoiced && invoicecase.Invoice.ClearingDate == null && invoicecase.IsYouCASH == true);

                    uow.PreFetch(invoiceCasesYoucashToClear, "Invoice", "Invoice.Company");
                    invoiceCasesYoucashToClear.ToList();

                }
            }
            catch (Exception) {
                throw;
            }
        }
    }
}
