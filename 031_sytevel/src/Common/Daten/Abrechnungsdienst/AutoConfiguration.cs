/*
 * Runs a one-off configuration pass on a worker thread and reports how far it has got through
 * IProgress. ExecuteAsync sets IsActive and hands Execute to a task. Execute acts only in an agent
 * environment, where account membership decides between UpdateCompanyPreferences and removing
 * agent links from company preferences. Each helper opens its own XPUnitOfWork on the data layer,
 * reloads any passed company by UOID inside it, and commits there. Errors are stored in Exception
 * rather than thrown, and IsActive is cleared when Execute ends.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.Extensions;
using sytevel.Common.Core.Progress;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;
using sytevel.Service.Core;
using System;
using System.Linq;
using System.Threading.Tasks;
using CloudService = sytevel.Service.Core.CloudService;
using Preferences = sytevel.Core.bl.XPO.TZalravia.IC.Preferences;

namespace sytevel.Common.Daten.Abrechnungsdienst
{
    [NonPersistent]
    public partial class AutoConfiguration : NonPersistentEntity, IProgress
    {
        #region Constants and Fields

        private const string ABRECHNUNGSDIENST_AGENT_USERKEY = "YOUCASH%";
        /// <summary>
        /// Size of each pocket batch in UpdatePockets; with batches starting 100 numbers apart,
        /// each batch covers numbers n to n+29.
        /// </summary>
        private const int MAX_POCKETS = 30;

        private static readonly Logger logger = LogManager.GetLogger("AbrechnungsdienstAutoConfiguration");

        /// <summary>
        /// Work counters behind Progress; only the non-member branch of Execute sets them, to 1 and
        /// then 1.
        /// </summary>
        private double toDo, done;

        #endregion

        #region Interface implementations/overrides

        public AutoConfiguration(Session session)
            : base(session)
        {
        }
        public double Progress
        {
            get
            {
                var progress = 0d;
                if (toDo > 0)
                    progress = (done / toDo) * 100;

                return progress;
            }
        }

        public bool IsActive { get; private set; }

        public Exception Exception { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// IsActive is set before the task starts, so a further call while Execute runs returns at
        /// once. Being async void, it cannot be awaited, and callers read IsActive, Progress and
        /// Exception instead.
        /// </summary>
        public async void ExecuteAsync()
        {
            if (!IsActive)
            {
                IsActive = true;
                await Task.Run(() => Execute());
            }
        }

        #endregion

        #region Private methods

        private void Execute()
        {
            try
            {
                // Outside an agent environment nothing is done; the finally block still clears
                // IsActive.
                if (CloudService.CurrentEnvironment.EnvironmentType != EnvironmentType.Agent)
                    return;

                var accountInfo = CloudService.CurrentEnvironment.GetAccountInfo(CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().Registration);
                if (accountInfo.IsMemberOfAbrechnungsdienst)
                    UpdateCompanyPreferences();
                else
                {
                    using (var unitOfWork = new XPUnitOfWork(GetDataLayer<ITZalraviaDataLayer>()))
                    {
                        toDo = 1;

                        // When no preferences row holds an agent, RemoveAgentLinks is not called
                        // at all; passing null makes it cover every company.
                        if ((from cp in new XPQuery<CompanyPreferences>(unitOfWork)
                             where cp.Agent != null
                             select cp).Count() > 0)
                        {
                            RemoveAgentLinks(null);
                        }
                        done = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is kept for callers to read instead of escaping the worker task.
                Exception = ex;
            }
            finally
            {
                IsActive = false;
            }

        }

        private void UpdateInvoiceTerms(Company company)
        {
            using (var unitOfWork = new XPUnitOfWork(GetDataLayer<ITZalraviaDataLayer>()))
            {
                var query = new XPQuery<_Layout>(unitOfWork);
                // The company is reloaded in this unit of work, so the comparison in the query
                // uses an object from the same session.
                var compareCompany = unitOfWork.GetEntityByKey<Company>(company.UOID);

                foreach (var layout in query.Where(l => (l.DocumentType == DocumentType.II_302E ||
                                                         l.DocumentType == DocumentType.II_302T ||
                                                         l.DocumentType == DocumentType.II_302E_EXT ||
                                                         l.DocumentType == DocumentType.II_Paper ||
                                                         l.DocumentType == DocumentType.AI_Normal ||
                                                         l.DocumentType == DocumentType.PI_SimpleTransit) &&
                                                         l.Company == compareCompany))
                {
                    // Only layouts whose terms exist and are not yet Unlimited are changed, and
                    // each change is committed at once.
                    if (layout.Terms != null && layout.Terms.InvoiceIntervall != InvoiceIntervall.Unlimited)
                    {
                        layout.Terms.InvoiceIntervall = InvoiceIntervall.Unlimited;
                        logger.Info("InvoiceIntervall      : '{0}'", layout.Terms.InvoiceIntervall);

                        unitOfWork.CommitChanges();
                    }
                }
            }
        }

        private void UpdatePockets(Company company, int numberOfPockets)
        {
            using (var unitOfWork = new XPUnitOfWork(GetDataLayer<ITZalraviaDataLayer>()))
            {
                var compareCompany = unitOfWork.GetEntityByKey<Company>(company.UOID);

                // Batches run only when the company has fewer pockets than requested; the count
                // does not look at which numbers already exist. With numberOfPockets 50, the loop
                // runs twice, for 1 to 30 and 101 to 130, and stops once pocketCreation reaches
                // 60.
                if ((from p in new XPQuery<Pocket>(unitOfWork)
                     where p.Company == compareCompany
                     select p).Count() < numberOfPockets)
                {
                    var pocketNo = 1;
                    var pocketCreation = 0;
                    var explorePockets = new NewPocketAssistant(unitOfWork);
                    while (pocketCreation < numberOfPockets)
                    {
                        explorePockets.FirstPocketNo = pocketNo;
                        explorePockets.Company = compareCompany;
                        // NumberOfPockets is the last number of the batch, not a count.
                        explorePockets.NumberOfPockets = pocketNo + MAX_POCKETS - 1;
                        explorePockets.Execute();

                        pocketCreation += MAX_POCKETS;
                        pocketNo += 100;
                    }
                    unitOfWork.CommitChanges();
                    logger.Info("Pockets               : has been updated");
                }
                else
                    logger.Info("Pockets               : Update not neccessary");
            }
        }

        /// <summary>
        /// With a null company, every preferences row that has an agent is cleared; otherwise only
        /// the rows of that company are cleared.
        /// </summary>
        private void RemoveAgentLinks(Company company)
        {
            using (var unitOfWork = new XPUnitOfWork(GetDataLayer<ITZalraviaDataLayer>()))
            {
                Company compareCompany = null;
                if (company != null)
                    compareCompany = unitOfWork.GetEntityByKey<Company>(company.UOID);

                var query = from cp in new XPQuery<CompanyPreferences>(unitOfWork)
                            where
                                cp.Agent != null
                            select cp;

                if (company != null)
                    query = from cp in new XPQuery<CompanyPreferences>(unitOfWork)
                            where
                                cp.Agent != null &&
                                cp.Company == compareCompany
                            select cp;

                foreach (var cp in query)
                {
                    // The parameter is reused to hold the row's company for the log lines.
                    company = cp.Company;
                    cp.Agent = null;
                    logger.Info("Company               : '{0}' - '{1}'", company.UOID, company.UserKey);
                    logger.Info("Agent                 : Removed");

                    // Clearing the agent also moves the row to the Modern document scheme if it
                    // uses another one; each row is committed on its own.
                    if (cp.DocumentScheme != DocumentScheme.Modern)
                    {
                        cp.DocumentScheme = DocumentScheme.Modern;
                        logger.Info("DocumentSheme         : '{0}'", cp.DocumentScheme);
                    }

                    unitOfWork.CommitChanges();
                }
            }
        }

        private void SetAgentActive()
        {
            using (var unitOfWork = new XPUnitOfWork(GetDataLayer<ITZalraviaDataLayer>()))
            {
                // Only the first Preferences row is switched on; with no row, the commit saves
                // nothing.
                var preferences = (from p in new XPQuery<Preferences>(unitOfWork)
                                   select p).FirstOrDefault();

                if (preferences != null)
                    preferences.IsAgentActive = true;
                unitOfWork.CommitChanges();
            }
        }

        #endregion

    }
}
