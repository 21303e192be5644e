/*
 * Persistent insurance record, stored in its own table, that adds validity dates, invoice and
 * document settings, a test indicator and a link to another record of the same type as alternative
 * pay master. The effective test indicator and co-payment method are worked out on each read from
 * the linked Organisation when inheritance applies. Default sets starting enum values, and
 * OnSaving turns the effective test indicator into a DocumentType before the base save runs.
 * GetPayMaster finds a record by institution number through a nested unit of work and hands back
 * the matching object from the caller's session.
 */
using System;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Common.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.DI {
	[MapInheritance( MapInheritanceType.OwnTable )]
	[ DBObjectType( ClassID = "1211" ) ]
	public class ImportedInsurance : Insurance	{
		public ImportedInsurance( Session session ) : base( session ) {
		}

		DateTime? validFrom;
		/// <summary>
		/// Stored as a date-only column, so any time of day on the assigned value is not kept; null
		/// leaves the start open.
		/// </summary>
		[ PersistentAttribute( "ValidFrom" ), DbType("date")]
		public DateTime? ValidFrom {
			get { return validFrom; }
			set { SetPropertyValue<DateTime?>( "ValidFrom", ref validFrom, value ); }
		}

		DateTime? validThrough;
		[ PersistentAttribute( "ValidThrough" ), DbType("date")]
		public DateTime? ValidThrough {
			get { return validThrough; }
			set { SetPropertyValue<DateTime?>( "ValidThrough", ref validThrough, value ); }
		}

		private bool? suppressCollectiveInvoice;
		/// <summary>
		/// Nullable, so unset (null) is kept apart from an explicit false.
		/// </summary>
		[PersistentAttribute("SuppressCollectiveInvoice")]
		public bool? SuppressCollectiveInvoice {
				get { return suppressCollectiveInvoice; }
				set { SetPropertyValue<bool?>("SuppressCollectiveInvoice", ref suppressCollectiveInvoice, value); }
		}


		private sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.EAPDocumentType eapDocumentType;
		[PersistentAttribute("EAPDOCTYPE")]		
		public sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.EAPDocumentType EAPDocumentType {
			get { return eapDocumentType; }
			set { SetPropertyValue<sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.EAPDocumentType>("EAPDocumentType", ref eapDocumentType, value); }
		}

		private sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.InvoiceTypeRehaExercise invoiceTypeRehaExercise;
		[PersistentAttribute("InvoiceTypeRehaExercise")]		
		public sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.InvoiceTypeRehaExercise InvoiceTypeRehaExercise {
			get { return invoiceTypeRehaExercise; }
			set { SetPropertyValue<sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.InvoiceTypeRehaExercise>("InvoiceTypeRehaExercise", ref invoiceTypeRehaExercise, value); }
		}

		private sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.TestIndicator testIndicator;
		[PersistentAttribute("TestIndicator")]
		public sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.TestIndicator TestIndicator {
				get { return testIndicator; }
				set { SetPropertyValue<sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.TestIndicator>("TestIndicator", ref testIndicator, value); }
		}

		[NonPersistentAttribute]
		public TestIndicator UsedTestIndicator { 
			get { 
				// The organisation's indicator is used only when an organisation is linked and
				// InheritTestIndicator equals true; in every other case, including a null flag,
				// this record's stored value is returned.
				if ( Organisation != null ) {
					if ( Organisation.InheritTestIndicator == true ) {
						return Organisation.TestIndicator;
					}
				}
				return testIndicator;
			}
		}

		/// <summary>
		/// Unlike the test indicator, the organisation's method is also used when this record's own
		/// method is None, so a record without an organisation can still return None.
		/// </summary>
		[NonPersistentAttribute]
		public CoPaymentCalculationMethod UsedCoPaymentCalculationMethod {
			get {
				if ( Organisation != null ) {
					if ( Organisation.InheritCoPaymentCalculationMethod == true 
						|| CoPaymentCalculationMethod == CoPaymentCalculationMethod.None ) {

						return Organisation.CoPaymentCalculationMethod;
					}
				}
				return CoPaymentCalculationMethod;
			}
		}

		ImportedInsurance alternativePayMaster;
		[Association]
		public ImportedInsurance AlternativePayMaster {
			get { return alternativePayMaster; }
			set { SetPropertyValue<ImportedInsurance>("AlternativePayMaster", ref alternativePayMaster, value); }
		}

		/// <summary>
		/// Reverse side of AlternativePayMaster: holds the records that name this one as their
		/// alternative pay master, filled by XPO from that association.
		/// </summary>
		[Association]
		XPCollection<ImportedInsurance> _AlternativePayMasterOfCollection {
			get { return GetCollection<ImportedInsurance>("_AlternativePayMasterOfCollection"); }
		}

		protected override void Default() {
			try {
				base.Default();
				// TestMode as the starting value means that, unless it is changed or inherited,
				// OnSaving will set DocumentType to II_302T.
				this.TestIndicator = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.TestIndicator.TestMode;
				this.EAPDocumentType = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.EAPDocumentType.MaschineReadable;
				this.InvoiceTypeRehaExercise = sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.InvoiceTypeRehaExercise.MaschineReadable;
			} catch ( Exception ) {
				throw;
			}
		}
		protected override void OnSaving() {
			try {
				// Switches on the effective indicator, so an organisation that passes on RealMode
				// yields II_302E even if this record stores TestMode; any other value leaves
				// DocumentType unchanged. This runs before base.OnSaving so the base save sees the
				// updated type.
				switch ( this.UsedTestIndicator ) {
					case TestIndicator.RealMode:
						this.DocumentType = DocumentType.II_302E;
						break;
					case TestIndicator.TestMode:
						this.DocumentType = DocumentType.II_302T;
						break;
					case TestIndicator.MixedMode:
						this.DocumentType = DocumentType.II_302E_EXT;
						break;

				}
				base.OnSaving();
			} catch ( Exception ) {
				throw;
			}
		}

		public static ImportedInsurance GetPayMaster( Session session, string paymasterInstitutionNo ) {
			// Null or empty numbers are rejected before the session is touched.
			ExceptionFactory.ThrowIfArgumentIsNullOrEmpty( paymasterInstitutionNo, "paymasterInstitutionNo" );
			ImportedInsurance result = null;
			using ( NestedUnitOfWork nested = session.BeginNestedUnitOfWork() ) {
				System.Linq.IQueryable<ImportedInsurance> xQuery = new XPQuery<ImportedInsurance>( nested );
				// FirstOrDefault with no ordering: if several records share the number, which one
				// is returned is not fixed; if none match, temp is null.
				ImportedInsurance temp = ( from n in xQuery
										   where n.InstitutionNo == paymasterInstitutionNo
										   select n ).FirstOrDefault();
				// The query object lives in the nested unit of work, so it is mapped back to its
				// counterpart in the outer session before that unit is disposed.
				result = nested.GetParentObject<ImportedInsurance>( temp );
			}
			return result;
		}

		public override bool IsCoPaymentRequired() {
			// Co-payment is required for this type regardless of its settings.
			return true;
		}
	}
}
