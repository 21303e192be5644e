/*
 * Abstract private prescription that persists its own insurance number. After the base
 * initialization, an insurance-paid case is switched to a patient-paid one with a default price
 * group and an empty insurance number. Any other case copies the patient's insurance number
 * instead.
 */
using System.Linq;
using DevExpress.Xpo;
using NLog;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "5112")]
    public abstract class _PrivatePrescription : _Prescription
	{
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region Constructors

		public _PrivatePrescription(DevExpress.Xpo.Session session) : base(session) { }

        #endregion

		#region Persistent Properties

		[Persistent("InsuranceNo"), Size(20)]
		public string InsuranceNo
		{
			get { return this.insuranceNo; }
			set { SetPropertyValue<string>("InsuranceNo", ref this.insuranceNo, value); }
		}

		private string insuranceNo;

		#endregion

		#region Initialization

		public override void InitCase(DocumentType documentType)
		{
			base.InitCase(documentType);

			// Requires PayMaster to be set by the base initialization, because it is dereferenced
			// here without a check.
			if (PayMaster.IsInstanceOf(typeof(Insurance)))
			{
				PayMaster = Patient;
				using (var nested = Session.BeginNestedUnitOfWork())
				{
					// Prefers the group flagged IsDefaultGroup. Without one it takes the first
					// group the query returns, and no ordering is applied to choose it.
					var priceGroup = new DevExpress.Xpo.XPQuery<RS.Group>(nested).Where(group => group.IsDefaultGroup == true).FirstOrDefault();
					if (priceGroup == null)
					{
						priceGroup = new DevExpress.Xpo.XPQuery<RS.Group>(nested).FirstOrDefault();
					}

					// GetParentObject returns the outer-session counterpart of the group found in
					// the nested unit, so the reference belongs to this case's session.
					PriceGroup = nested.GetParentObject(priceGroup);
					InsuranceNo = string.Empty;
				}
			}
			else
			{
				// When the pay master is not an Insurance, the patient's number is copied once at
				// initialization.
				InsuranceNo = Patient.InsuranceNo;
			}
		}

		#endregion
	}
}
