/*
 * Persistent institution variant stored in the parent table that adds a nine-character institution
 * number and private XPO association collections linking it to invoices as agent or factor and to
 * company preferences as agent.
 */
namespace sytevel.Core.bl.XPO.TZalravia.DI
{
	using DevExpress.Xpo;
	using sytevel.Core.bl.XPO.TZalravia.Attributes;
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "123")]
	public class ReadOnlyInstitution : Institution
	{
		public ReadOnlyInstitution(Session session)
			: base(session)
		{
		}
		private string institutionNo;
		[Persistent("InstitutionNo")]
		[Size(9)]
		public string InstitutionNo
		{
			get => institutionNo;
			set => SetPropertyValue(nameof(InstitutionNo), ref institutionNo, value);
		}


		/// <summary>
		/// Kept private; these serve only as this side of the XPO associations, and each property
		/// passes its own name to GetCollection.
		/// </summary>
		[Association("INInvoice_Agent")]
		private XPCollection<sytevel.Core.bl.XPO.TZalravia.IN.Invoice> _AgentOfCollection
		{
			get => GetCollection<sytevel.Core.bl.XPO.TZalravia.IN.Invoice>(nameof(_AgentOfCollection));
		}


		[Association("INInvoice_Factor")]
		private XPCollection<sytevel.Core.bl.XPO.TZalravia.IN.Invoice> _FactorOfCollection
		{
			get => GetCollection<sytevel.Core.bl.XPO.TZalravia.IN.Invoice>(nameof(_FactorOfCollection));
		}


		[Association]
		private XPCollection<sytevel.Core.bl.XPO.TZalravia.IN.CompanyPreferences> IN_CompanyPreferences_Agents
		{
			get => GetCollection<sytevel.Core.bl.XPO.TZalravia.IN.CompanyPreferences>(nameof(IN_CompanyPreferences_Agents));
		}
	}
}
