using DevExpress.Xpo;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IN;
using sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;
using System;
using System.Linq;

namespace sytevel.Common.Daten.Abrechnungsdienst
{
    public partial class AutoConfiguration
    {
        private T GetDataLayer<T>() where T : class
        {
            return Session.GetDataLayer<T>();
        }

        /// <summary>
        /// For an account of the billing service: links every company to the billing agent (the institution
        /// with the user key "YOUCASH%") with the YouCASH document scheme, sets its invoice terms and pockets,
        /// and marks the agent active. One progress step per company.
        /// </summary>
        private void UpdateCompanyPreferences()
        {
            using (var unitOfWork = new XPUnitOfWork(GetDataLayer<ITZalraviaDataLayer>()))
            {
                var agent = new XPQuery<ReadOnlyInstitution>(unitOfWork).FirstOrDefault(i => i.UserKey == ABRECHNUNGSDIENST_AGENT_USERKEY);
                if (agent == null)
                    throw new InvalidOperationException($"Der Agenteneintrag '{ABRECHNUNGSDIENST_AGENT_USERKEY}' wurde nicht gefunden.");

                var companyPreferences = new XPQuery<CompanyPreferences>(unitOfWork).Where(cp => cp.Company != null).ToList();
                toDo = companyPreferences.Count;
                done = 0;

                foreach (var cp in companyPreferences)
                {
                    logger.Info("Company               : '{0}' - '{1}'", cp.Company.UOID, cp.Company.UserKey);
                    cp.Agent = agent;
                    cp.DocumentScheme = DocumentScheme.YouCASH;
                    unitOfWork.CommitChanges();

                    UpdateInvoiceTerms(cp.Company);
                    UpdatePockets(cp.Company, MAX_POCKETS);
                    done++;
                }
            }

            SetAgentActive();
        }
    }
}
