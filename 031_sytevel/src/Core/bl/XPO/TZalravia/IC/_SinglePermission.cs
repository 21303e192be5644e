/*
 * Abstract single-permission case stored in its parent's table that disables scheduling when
 * constructed. It persists a maximum rate, a total to pay, a dossier reference, an injury text and
 * a reference to a transit doctor.
 */
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "512")]
    public abstract class _SinglePermission : _InvoiceCase
    {
		#region Constructors

		public _SinglePermission(DevExpress.Xpo.Session session) : base(session) {
			// Set in the constructor, so every subclass instance starts unschedulable, as
			// SimpleTransitCase does.
			allowScheduling = false;
		}

		#endregion

		#region Persistent Properties

        /// <summary>
        /// Nullable, so a case can leave the maximum rate unset instead of storing zero.
        /// </summary>
        [Persistent("MaximumRate")]
        public decimal? MaximumRate
        {
            get { return this.maximumRate; }
            set { SetPropertyValue<decimal?>("MaximumRate", ref this.maximumRate, value); }
        }

        private decimal? maximumRate;

        [Persistent("TotalToPay")]
        public decimal? TotalToPay
        {
            get { return this.totalToPay; }
            set { SetPropertyValue<decimal?>("TotalToPay", ref this.totalToPay, value); }
        }

        private decimal? totalToPay;

        /// <summary>
        /// Both text fields, this one and Injury, are capped at 50 characters.
        /// </summary>
        [Persistent("DossierReference"), Size(50)]
        public string DossierReference
        {
            get { return this.dossierReference; }
            set { SetPropertyValue<string>("DossierReference", ref this.dossierReference, value); }
        }

        private string dossierReference;

        [Persistent("Injury"), Size(50)]
        public string Injury
        {
            get { return this.injury; }
            set { SetPropertyValue<string>("Injury", ref this.injury, value); }
        }

        private string injury;

        /// <summary>
        /// A single doctor reference, joined through the named association
        /// ICSinglePermission-TransitDoctors.
        /// </summary>
        [Association("ICSinglePermission-TransitDoctors")]
        public MedicalDoctor TransitDoctor
        {
            get { return this.transitDoctor; }
            set { SetPropertyValue<MedicalDoctor>("TransitDoctor", ref this.transitDoctor, value); }
        }

        private MedicalDoctor transitDoctor;

        #endregion
    }
}
