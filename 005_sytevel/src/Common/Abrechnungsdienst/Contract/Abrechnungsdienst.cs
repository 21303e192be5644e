/*
 * Declares two WCF duplex service contracts, each naming IServiceCallback as its callback contract
 * so the service can call methods on the client. Every client verb shown except TestDatabase calls
 * an operation of the same name on IAbrechnungsdienstCachedService. The two interfaces share most
 * operations but differ. Only the cached one has UpdateUrsprungsFall, CreateTransaktionen,
 * ImportKorrekturbelege and CopyMLBToFactomat. Only the other has CreateTransactions,
 * ExportTransactions and UndoExportTransactions.
 */
using NLog;
using System;
using System.Data.Odbc;
using DevExpress.Xpo;
using System.Transactions;
using DevExpress.Data.Filtering;
using sytevel.Common.Core.Xml;
using sytevel.Common.Core.Xpo;
using sytevel.Server.Core;
using sytevel.Common.Core.Xpo.Service;
using sytevel.Common.Core.Xpo.Service.Contract;
using sytevel.Common.Abrechnungsdienst.Model;
using sytevel.Common.Abrechnungsdienst.Model.Enumerations;

namespace sytevel.Common.Abrechnungsdienst.Contract
{
	/// <summary>
	/// Builds on ICachedObjectDuplexService from the shared Xpo service layer and adds the commands
	/// the client verbs send.
	/// </summary>
	[System.ServiceModel.ServiceContract(CallbackContract = typeof(IServiceCallback))]
	public interface IAbrechnungsdienstCachedService : ICachedObjectDuplexService
	{
		/// <summary>
		/// None of these operations sets IsOneWay, so each is request-reply. The client call blocks
		/// until the service returns, and a service fault comes back as an exception, which is what
		/// CheckBFSAccountOptions catches.
		/// </summary>
		[System.ServiceModel.OperationContract]
		void TestRegister(String register);
		/// <summary>
		/// The client's WhatIf switch arrives here as useTestMode.
		/// </summary>
		[System.ServiceModel.OperationContract]
		void UpdateUrsprungsFall(String register, Boolean useTestMode);
		[System.ServiceModel.OperationContract]
		void TestInstitution(String institutionNo);
		[System.ServiceModel.OperationContract]
		void CheckBFSAccount(String institutionNo);
		/// <summary>
		/// The client's argument order must match this parameter order exactly, because the
		/// arguments are positional. For example, basicCharge and pricePerItem are both Decimal, so
		/// swapping them would still compile.
		/// </summary>
		[System.ServiceModel.OperationContract]
		void CreateCompany(String register, String institutionNo, String caption, AccountType accountType, String debitAccount,
			String street, String zip, String city, String email,
			Decimal basicCharge, Decimal pricePerItem, Int32 interval, String paymentTerm, DateTime predecessorExpiration,
			String calendarType);
		[System.ServiceModel.OperationContract]
		void EMail(String reportDirectory, String reportFileMask, String subject, String bodyFile, Boolean preview);
		[System.ServiceModel.OperationContract]
		void ExportCommissionData(String outputFileUNC, Boolean whatIf);
		[System.ServiceModel.OperationContract]
		void ExportAccounting(String outputDirectoryUNC, AccountType accountType, DateTime accountDate, String prebookAccount);
		[System.ServiceModel.OperationContract]
		void ImportDeductions(String baseDirectoryUNC);
		[System.ServiceModel.OperationContract]
		void ImportScannedImages(String imageDirectoryUNC);
		[System.ServiceModel.OperationContract]
		void PrintPendingInvoices(String outputDirectoryUNC, String register, String institutionNo);
		[System.ServiceModel.OperationContract]
		void PrintDuplicates(String outputDirectoryUNC, String register, Int32 invoiceUserKey, DateTime? printDate);
		/// <summary>
		/// Both date bounds are nullable, so Print can receive an open range on either side.
		/// </summary>
		[System.ServiceModel.OperationContract]
		void Print(String reportPath, String register, String reportID, DateTime? fromDate, DateTime? throughDate, AccountType accountType);
		[System.ServiceModel.OperationContract]
		void ValidateScannedDocuments(String logDirectoryUNC, String register, String institutionNo, ValidationStep validationStep);
		[System.ServiceModel.OperationContract]
		void CreateTransaktionen();
		/// <summary>
		/// This is the only operation in this interface with a result. It returns a String, whereas
		/// the same name in IAbrechnungsdienstService returns void.
		/// </summary>
		[System.ServiceModel.OperationContract]
		String ImportStapel(String stapeldatei);
		[System.ServiceModel.OperationContract]
		void ImportKorrekturbelege(DateTime? auszahlungsdatum);
		/// <summary>
		/// The second parameter is named registration, and the client fills it from its Register
		/// option.
		/// </summary>
		[System.ServiceModel.OperationContract]
		void CopyMLBToFactomat(String outputDirectoryUNC, String registration, DateTime? vonDatum, DateTime? bisDatum);
	}

	/// <summary>
	/// Builds on IObjectDuplexService rather than the cached variant. It spells CreateTransactions
	/// in English where the cached contract has CreateTransaktionen.
	/// </summary>
	[System.ServiceModel.ServiceContract(CallbackContract = typeof(IServiceCallback))]
  	public interface IAbrechnungsdienstService : IObjectDuplexService
  	{
		[System.ServiceModel.OperationContract]
		void TestRegister(String register);
		[System.ServiceModel.OperationContract]
		void TestInstitution(String institutionNo);
		[System.ServiceModel.OperationContract]
		void CheckBFSAccount(String institutionNo);
		[System.ServiceModel.OperationContract]
		void CreateCompany(String register, String institutionNo, String caption, AccountType accountType, String debitAccount,
			String street, String zip, String city, String email,
			Decimal basicCharge, Decimal pricePerItem, Int32 interval, String paymentTerm, DateTime predecessorExpiration,
			String calendarType);
		[System.ServiceModel.OperationContract]
		void EMail(String reportDirectory, String reportFileMask, String subject, String bodyFile, Boolean preview);
		[System.ServiceModel.OperationContract]
		void ExportCommissionData(String outputFileUNC, Boolean whatIf);
		[System.ServiceModel.OperationContract]
		void ExportAccounting(String outputDirectoryUNC, AccountType accountType, DateTime accountDate, String prebookAccount);
		[System.ServiceModel.OperationContract]
		void ImportDeductions(String baseDirectoryUNC);
		[System.ServiceModel.OperationContract]
		void ImportScannedImages(String imageDirectoryUNC);
		[System.ServiceModel.OperationContract]
		void PrintPendingInvoices(String outputDirectoryUNC, String register, String institutionNo);
		[System.ServiceModel.OperationContract]
		void PrintDuplicates(String outputDirectoryUNC, String register, Int32 invoiceUserKey, DateTime? printDate);
		[System.ServiceModel.OperationContract]
		void Print(String reportPath, String register, String reportID, DateTime? fromDate, DateTime? throughDate, AccountType accountType);
		[System.ServiceModel.OperationContract]
		void ValidateScannedDocuments(String logDirectoryUNC, String register, String institutionNo, ValidationStep validationStep);
		[System.ServiceModel.OperationContract]
		void CreateTransactions();
		[System.ServiceModel.OperationContract]
		void ImportStapel(String stapeldatei);
		/// <summary>
		/// ExportTransactions and UndoExportTransactions exist only in this interface; the export
		/// is identified by a String exportId.
		/// </summary>
		[System.ServiceModel.OperationContract]
		void ExportTransactions(String outputDirectory);
		[System.ServiceModel.OperationContract]
		void UndoExportTransactions(String exportId);
  	}
}
