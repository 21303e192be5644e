using System;
using System.Linq;
using System.IO;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;
using sytevel.Common.Core.Xpo.Converters;

using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.AI.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.DI.Enumerations;

using static System.FormattableString;

namespace sytevel.Core.bl.XPO.TZalravia.AI
{
	/// <summary>
	/// Stored in the AIPREF table of the _Preferences base, with ClassID "FP1" telling the row type
	/// apart. Defaults come from Default, and the running numbers are advanced through their own
	/// unit of work so that other sessions see them.
	/// </summary>
	[MapInheritance(MapInheritanceType.ParentTable)]
	[DBObjectType(ClassID = "FP1")]
	public class Preferences : _Preferences
	{
		# region fields

		private InterfaceType interfaceType;
		private bool? isDebugMode;

		private string importFilenameOrDirectory;
		private string exportFilenameOrDirectory;
		private string exportFilenameOrDirectory2; // Kreditorendatei

		private string streamControlFileImport;
		private string streamControlFileExport;
		private string streamControlFileExport2; // Kreditorendatei

		private bool? isFileDeletedAfterImport;

		private INTransferMode inTransferMode;
		private string inReceivablesAccountNo;
		private string inCoPaymentDeductionAccountNo;
		private string inRevenueAccountNo;
		private string inCasePaymentDeductionAccountNo;
		private string inExpenseClearingAccountNo;
		private string inSalesAccountMaskIndividuals;
		private string inSalesAccountMaskInstitutions;
		private string inSalesAccountMaskInsurances;

		private CRTransferMode crTransferMode;
		private string crRevenueAccountNo;
		private string crCashAccountNo;
		private string crExpenseAccountNo;
		private string crCoPaymentDepositAccountNo;

		private CSTransferMode csTransferMode;
		private string csOffsetAccountNo;
		private string csSalaryAccountNo;
		private string csObligationsAccountNo;
		private string csCostAccountNo;
		private string csPayableAccountNo;

		private int? nextImportHeaderNo;
		private int? nextExportHeaderNo;
		private int? nextTransactionNo;

		private Company company;

		# endregion

		#region ctor

		public Preferences(Session session) : base(session)
		{
		}

		#endregion

		#region properties

		/// <summary>
		/// Stored as the enum name text rather than its number, so the column holds at most 12
		/// characters and renaming an enum member breaks rows already saved.
		/// </summary>
		[ValueConverter(typeof(EnumStringValueConverter<InterfaceType>))]
		[Persistent("InterfaceClass"), Size(12)]
		public InterfaceType InterfaceType
		{
			get
			{
				return interfaceType;
			}
			set
			{
				SetPropertyValue("InterfaceType", ref interfaceType, value);
			}
		}

		[Persistent("DebugMode")]
		public bool? IsDebugMode
		{
			get
			{
				return isDebugMode;
			}
			set
			{
				SetPropertyValue("IsDebugMode", ref isDebugMode, value);
			}
		}

		[Persistent("ImportFilenameOrDirectory"), Size(255)]
		public string ImportFilenameOrDirectory
		{
			get
			{
				return importFilenameOrDirectory;
			}
			set
			{
				SetPropertyValue("ImportFilenameOrDirectory", ref importFilenameOrDirectory, value);
			}
		}

		[Persistent("ExportFilenameOrDirectory"), Size(255)]
		public string ExportFilenameOrDirectory
		{
			get
			{
				return exportFilenameOrDirectory;
			}
			set
			{
				SetPropertyValue("ExportFilenameOrDirectory", ref exportFilenameOrDirectory, value);
			}
		}

		[Persistent("ExportFilenameOrDirectory2"), Size(255)]
		public string ExportFilenameOrDirectory2
		{
			get
			{
				return exportFilenameOrDirectory2;
			}
			set
			{
				SetPropertyValue("ExportFilenameOrDirectory2", ref exportFilenameOrDirectory2, value);
			}
		}

		[Persistent("StreamControlFile"), Size(64)]
		public string StreamControlFileImport
		{
			get
			{
				return streamControlFileImport;
			}
			set
			{
				SetPropertyValue("StreamControlFileImport", ref streamControlFileImport, value);
			}
		}

		[Persistent("StreamControlFileExport"), Size(64)]
		public string StreamControlFileExport
		{
			get
			{
				return streamControlFileExport;
			}
			set
			{
				SetPropertyValue("StreamControlFileExport", ref streamControlFileExport, value);
			}
		}

		[Persistent("StreamControlFileExport2"), Size(64)]
		public string StreamControlFileExport2
		{
			get
			{
				return streamControlFileExport2;
			}
			set
			{
				SetPropertyValue("StreamControlFileExport2", ref streamControlFileExport2, value);
			}
		}

		[Persistent("DeleteFileAfterImport")]
		public bool? IsFileDeletedAfterImport
		{
			get
			{
				return isFileDeletedAfterImport;
			}
			set
			{
				SetPropertyValue("IsFileDeletedAfterImport", ref isFileDeletedAfterImport, value);
			}
		}

		// import interface: sales transfer mode

		public INTransferMode INTransferMode
		{
			get	{ return inTransferMode; }
			set {
				SetPropertyValue("INTransferMode", ref inTransferMode, value);
			}
		}

		/// <remarks>
		/// The INReceivablesAccountNo field contains the account number of the debtors account for
		/// PIDX12, PIDX12/71, PSCH2004, XMLSGB12, SMedi and for PIDX12 and AXTNoIFOC
		/// the deferral account.
		/// Only relevant in case of debtors accounting.
		/// </remarks>
		[Persistent("INReceivablesAccountNo"), Size(10)]
		public string INReceivablesAccountNo
		{
			get	{return inReceivablesAccountNo;}
			set	{SetPropertyValue("INReceivablesAccountNo", ref inReceivablesAccountNo, value );}
		}

		/// <remarks>
		/// The INCoPaymentDeductionAccountNo field contains the account number of the co-payment deduction account for
		/// PIDX12, PIDX12/71, PSCH2004, XMLSGB12, SMedi.
		/// Only relevant in case of debtors accounting.
		/// </remarks>
		[Persistent("INCoPaymentDeductionAccountNo"), Size(10)]
		public string INCoPaymentDeductionAccountNo
		{
			get { return inCoPaymentDeductionAccountNo; }
			set { SetPropertyValue("INCoPaymentDeductionAccountNo", ref inCoPaymentDeductionAccountNo, value); }
		}

		/// <remarks>
		/// The INRevenueAccountNo field contains the account number of the revenue account for
		/// PIDX12, PIDX12/71, PSCH2004, XMLSGB12, SMedi and for PIDX12 and AXTNoIFOC
		/// the reversing account.
		/// Only relevant in case of <b>payment transaction accounting</b>.
		/// </remarks>
		[Persistent("INRevenueAccountNo"), Size(10)]
		public string INRevenueAccountNo
		{
			get	{return inRevenueAccountNo;}
			set	{SetPropertyValue("INRevenueAccountNo", ref inRevenueAccountNo, value );}
		}


		/// <remarks>
		/// The INCasePaymentDeductionAccountNo field contains the account number of the case prepayment deduction account for
		/// PIDX12, PIDX12/71, PSCH2004, XMLSGB12, SMedi.
		/// Only relevant in case of debtors accounting.
		/// </remarks>
		[Persistent("INCasePaymentDeductionAccountNo"), Size(10)]
		public string INCasePaymentDeductionAccountNo {
			get { return inCasePaymentDeductionAccountNo; }
			set { SetPropertyValue("INCasePaymentDeductionAccountNo", ref inCasePaymentDeductionAccountNo, value); }
		}

		/// <remarks>
		/// The INExpenseClearingAccountNo field contains the account number of the expense clearing account for
		/// PIDX12 and AXTNoIFOC
		/// Only relevant in case of <b>item-related accounting</b> of patient bills.
		/// </remarks>
		[Persistent("INExpenseClearingAccountNo"), Size(10)]
		public string INExpenseClearingAccountNo
		{
			get	{ return inExpenseClearingAccountNo;}
			set	{ SetPropertyValue("INExpenseClearingAccountNo", ref inExpenseClearingAccountNo, value); }
		}

		/// <remarks>
		/// The INSalesAccountMaskIndividuals field contains the account code resolution and selection definition
		/// for PIDX12 and AXTNoIFOC
		/// Only relevant in case of revenue accounting of patient bills.
		/// </remarks>
		[Persistent("INSalesAccountMaskIndividuals"), Size(20)]
		public string INSalesAccountMaskIndividuals
		{
			get { return inSalesAccountMaskIndividuals; }
			set { SetPropertyValue("INSalesAccountMaskIndividuals", ref inSalesAccountMaskIndividuals, value); }
		}

		/// <remarks>
		/// The INSalesAccountMaskInstitutions field contains the account code resolution and selection definition
		/// for PIDX12 and AXTNoIFOC
		/// Only relevant in case of revenue accounting of patient bills.
		/// </remarks>
		[Persistent("INSalesAccountMaskInstitutions"), Size(20)]
		public string INSalesAccountMaskInstitutions
		{
			get { return inSalesAccountMaskInstitutions; }
			set { SetPropertyValue("INSalesAccountMaskInstitutions", ref inSalesAccountMaskInstitutions, value); }
		}

		/// <remarks>
		/// The INSalesAccountMaskInsurances field contains the account code resolution and selection definition
		/// for PIDX12 and AXTNoIFOC
		/// Only relevant in case of revenue accounting of patient bills.
		/// </remarks>
		[Persistent("INSalesAccountMaskInsurances"), Size(20)]
		public string INSalesAccountMaskInsurances
		{
			get { return inSalesAccountMaskInsurances; }
			set { SetPropertyValue("INSalesAccountMaskInsurances", ref inSalesAccountMaskInsurances, value); }
		}

		// export interface: cash receipt transfer mode

		public CRTransferMode CRTransferMode
		{
			get	{ return crTransferMode; }
			set { SetPropertyValue("CRTransferMode", ref crTransferMode, value); }
		}

		/// <remarks>
		/// The CRRevenueAccountNo field contains the account number of the revenue account for
		/// ADX, NADX and AXTJIFOC.
		/// Only relevant in case of <b>payment transaction accounting</b>.
		/// </remarks>
		[Persistent("CRRevenueAccountNo"), Size(10)]
		public string CRRevenueAccountNo
		{
			get	{ return crRevenueAccountNo;}
			set	{ SetPropertyValue("CRRevenueAccountNo", ref crRevenueAccountNo, value); }
		}

		/// <remarks>
		/// The CRCashAccountNo field contains the account number of the cash account for
		/// ADX, NADX and AXTJIFOC. 
		/// Only relevant in case of <b>payment transaction accounting</b>.
		/// </remarks>
		[Persistent("CRCashAccountNo"), Size(10)]
		public string CRCashAccountNo
		{
			get	{ return crCashAccountNo;}
			set	 { SetPropertyValue("CRCashAccountNo", ref crCashAccountNo, value); }
		}

		/// <remarks>
		/// The CRExpenseAccountNo field contains the account number of the expense account for
		/// NADX.
		/// Only relevant in case of <b>item-related accounting</b>.
		/// </remarks>
		[Persistent("CRExpenseAccountNo"), Size(10)]
		public string CRExpenseAccountNo
		{
			get	{ return crExpenseAccountNo;}
			set	{ SetPropertyValue("CRExpenseAccountNo", ref crExpenseAccountNo, value); }
		}

		/// <remarks>
		/// The CRCoPaymentDepositAccountNo field contains the account number of the co-payment deposit account for
		/// ADX and NADX.
		/// Only relevant in case of debtors accounting.
		/// </remarks>
		[Persistent("CRCoPaymentDepositAccountNo"), Size(10)]
		public string CRCoPaymentDepositAccountNo {
			get { return crCoPaymentDepositAccountNo; }
 			set { SetPropertyValue("CRCoPaymentDepositAccountNo", ref crCoPaymentDepositAccountNo, value); }
		}

		// export interface: cashbook transfer mode

		public CSTransferMode CSTransferMode
		{
			get { return csTransferMode; }
			set { SetPropertyValue("CSTransferMode", ref csTransferMode, value); }
		}

		/// <remarks>
		/// The CSOffsetAccountNo field contains the account number of the trial balance
		/// account credited in a cash payment receipt transaction or cash disbursement transaction respectively 
		/// for AGD and Excel interfaces.
		/// Only relevant in case of transferring cashbook transactions.
		/// </remarks>
		[Persistent("CSOffsetAccountNo"), Size(10)]
		public string CSOffsetAccountNo
		{
			get	{ return csOffsetAccountNo;}
			set	{ SetPropertyValue("CSOffsetAccountNo", ref csOffsetAccountNo, value); }
		}

		/// <remarks>
		/// The CSSalaryAccountNo field contains the account number of the salary account for
		/// AGD and Excel interfaces.
		/// Only relevant in case of transferring cashbook transactions.
		/// </remarks>
		[Persistent("CSSalaryAccountNo"), Size(10)]
		public string CSSalaryAccountNo
		{
			get	{ return csSalaryAccountNo;}
			set	{ SetPropertyValue("CSSalaryAccountNo", ref csSalaryAccountNo, value); }
		}

		/// <remarks>
		/// The CSObligationsAccountNo field contains the account number of the social insurance account for
		/// AGD and Excel interfaces.
		/// Only relevant in case of transferring cashbook transactions.
		/// </remarks>
		[Persistent("CSObligationsAccountNo"), Size(10)]
		public string CSObligationsAccountNo
		{
			get	{ return csObligationsAccountNo;}
			set	{ SetPropertyValue("CSObligationsAccountNo", ref csObligationsAccountNo, value); }
		}

		/// <remarks>
		/// The CSCostAccountNo field contains the account number of the expense account for
		/// AGD and Excel interfaces.
		/// Only relevant in case of transferring cashbook transactions.
		/// </remarks>
		[Persistent("CSCostAccountNo"), Size(10)]
		public string CSCostAccountNo
		{
			get	{ return csCostAccountNo;}
			set	 { SetPropertyValue("CSCostAccountNo", ref csCostAccountNo, value);  }
		}

		/// <remarks>
		/// The CSPayableAccountNo field contains the account number of the payable accounts ledger account for
		/// AGD and Excel interfaces.
		/// Only relevant in case of transferring cashbook transactions.
		/// </remarks>
		[Persistent("CSPayableAccountNo"), Size(10)]
		public string CSPayableAccountNo
		{
			get	{return csPayableAccountNo;}
			set	{ SetPropertyValue("CSPayableAccountNo", ref csPayableAccountNo, value);  }
		}

		[Persistent("NextImportHeaderNo")]
		public int? NextImportHeaderNo
		{
			get	{return nextImportHeaderNo;}
			set	{SetPropertyValue("NextImportHeaderNo", ref nextImportHeaderNo, value);}
		}

		[Persistent("NextExportHeaderNo")]
		public int? NextExportHeaderNo
		{
			get	{return nextExportHeaderNo;}
			set	{SetPropertyValue("NextExportHeaderNo", ref nextExportHeaderNo, value);}
		}

		[Persistent("NextTransactionNo")]
		public int? NextTransactionNo
		{
			get	{return nextTransactionNo;}
			set	{SetPropertyValue("NextTransactionNo", ref nextTransactionNo, value);}
		}

		[Association]
		public Company Company
		{
			get { return company; }
			set { SetPropertyValue<Company>("Company", ref company, value); }
		}

		#endregion

		#region methods

		/// <summary>
		/// Returns null for any direction other than Export or Import. Each call commits an
		/// increment, so calling twice uses up two numbers.
		/// </summary>
		public int? GetNextHeaderNo(Direction direction)
		{
            int? headerNoOut = null;
			try
			{
				if (direction == Direction.Export)
				{
					headerNoOut = GetNextExportHeaderNo();
				}

				if (direction == Direction.Import)
				{
					headerNoOut = GetNextImportHeaderNo();
				}
			}
			catch (Exception)
			{
			  throw;
			}

            return headerNoOut;
		}

		/// <summary>
		/// Read the current header no from preferences, increment and save setting, reload preferences, returns the header no
		/// </summary>
		/// <returns>The incremented Header no of the last import file successfully read</returns>
		private int? GetNextImportHeaderNo()
		{
			int? headerNoOut = null;
			try
			{
                using (var unitOfWork = new UnitOfWork(Session.DataLayer))
                {
                    var preference = unitOfWork.GetObjectByKey<Preferences>(UOID);
                    // The number wraps after 999999 back to 1, so it never exceeds six digits. If
                    // the stored value is null, null + 1 stays null and the method returns null.
                    if (preference.NextImportHeaderNo == 999999)
                    {
                        preference.NextImportHeaderNo = 1;
                    }
                    else
                    {
                        preference.NextImportHeaderNo = preference.NextImportHeaderNo + 1;
                    }
                    unitOfWork.CommitChanges();
                    // Taken from the committed object, as a reload can already hold another
                    // caller's increment.
                    headerNoOut = preference.NextImportHeaderNo;
                }

                // Reload pulls the committed value into this instance; without it
                // NextImportHeaderNo would still show the old number.
                this.Reload();
			}
			catch (Exception)
			{
			  throw;
			}
            return headerNoOut;
		}

		/// <summary>
		/// Read the current header no from preferences, increment and save setting, reload preferences, returns the header no
		/// </summary>
		/// <returns>The incremented Header no of the last export file successfully written</returns>
		private int? GetNextExportHeaderNo()
		{
            int? headerNoOut = null;
            try
            {
                using (var unitOfWork = new UnitOfWork(Session.DataLayer))
                {
                    var preference = unitOfWork.GetObjectByKey<Preferences>(UOID);
                    // Same six-digit wrap as on import: 999999 is followed by 1. A null value
                    // stays null.
                    if (preference.NextExportHeaderNo == 999999)
                    {
                        preference.NextExportHeaderNo = 1;
                    }
                    else
                    {
                        preference.NextExportHeaderNo = preference.NextExportHeaderNo + 1;
                    }
                    unitOfWork.CommitChanges();
                    headerNoOut = preference.NextExportHeaderNo;
                }

                // Reload pulls the committed value into this instance; the number returned is the
                // one just committed.
                this.Reload();
            }
            catch (Exception)
            {
                throw;
            }

            return headerNoOut;
        }

		/// <summary>
		/// Unlike the header numbers, this counter never wraps, and an increment past int.MaxValue
		/// overflows. If it is null, it stays null.
		/// </summary>
		public int? GetNextTransactionNo()
		{
            int? headerNoOut = null;
            try
			{
                using (var unitOfWork = new UnitOfWork(Session.DataLayer))
                {
                    var preference = unitOfWork.GetObjectByKey<Preferences>(UOID);
                    preference.NextTransactionNo = preference.NextTransactionNo + 1;
                    unitOfWork.CommitChanges();
                    headerNoOut = preference.NextTransactionNo;
                }

                this.Reload();
			}
			catch (Exception)
			{
			  throw;
			}
            return headerNoOut;
        }

		# endregion

		# region overrides

		/// <summary>
		/// Counters start at 0, so the first Get call returns 1. File defaults point into the
		/// current user's Documents folder of the process that creates the row.
		/// </summary>
		protected override void Default()
		{
			try
			{
				base.Default();
				NextExportHeaderNo = 0;
				NextImportHeaderNo = 0;
				NextTransactionNo = 0;
				IsFileDeletedAfterImport = false;

				ImportFilenameOrDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "IMPORT.TXT");
				ExportFilenameOrDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "EXPORT.TXT");
				ExportFilenameOrDirectory2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DEBITOR.TXT");
				StreamControlFileImport = "none.txt";
				StreamControlFileExport = "none.txt";
				StreamControlFileExport2 = "none.txt";

				// These mask strings are read by code outside this class; the prefix digit is the
				// only thing that differs between the three.
				INSalesAccountMaskIndividuals = "2%u:4";
				INSalesAccountMaskInstitutions = "3%u:4";
				INSalesAccountMaskInsurances = "4%u:4";

                InterfaceType = InterfaceType.None;
                INTransferMode = INTransferMode.None;
                CRTransferMode = CRTransferMode.None;
                CSTransferMode = CSTransferMode.None;
            }
			catch (Exception)
			{
				throw;
			}
		}

		#endregion

		/// <summary>
		/// Returns null when the company has no preferences row. The query runs in a nested unit of
		/// work, and GetParentObject hands back the instance that belongs to the session passed in,
		/// so the returned object lives in that session.
		/// </summary>
		public static Preferences GetPreferences(Session session, Company company)
		{
			Preferences preferences = null;
			try
			{
				using (var unitOfWork = session.BeginNestedUnitOfWork())
				{
						// If several rows match the company, FirstOrDefault takes whichever the
						// query returns first.
						var preferences_ = new XPQuery<Preferences>(unitOfWork).Where(pref => pref.Company == company).FirstOrDefault();
						if (preferences_ != null)
						{
							preferences = unitOfWork.GetParentObject(preferences_);
						}
				}
			}
			catch (Exception)
			{
				throw;
			}
			return preferences;
		}
	}
}
