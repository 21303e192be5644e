/*
 * Persists an invoice document through XPO: amounts, dates, linked institutions, layouts, and
 * collections of reminders, cases and salaries, stored in the parent document table.
 * SetPreferences copies layouts and the company preferences from the managing company.
 * IsInvoiceOfAbrechnungsdienst and GetInvoiceNo read those preferences and return false or an
 * empty number while they are null. Kassieren posts the invoice's balance, or a reversal of it, to
 * the Asello cash register through blocking calls on async client methods. It then records an
 * account entry through the COM prototype and opens the receipt on the matched device. The
 * remaining methods run a parameterised SQL script, block billing of price lists that start in the
 * future, and map document types to report files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpo;
using NLog;
using sytevel.Core.bl.Interop.TZalravia;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.CS;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IN.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Client.Core.ui;
using sytevel.Client.Core.ui.COM;
using sytevel.Common.Core.Exceptions;
using sytevel.Common.Core.RemoteDesktopServices;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.DB;
using sytevel.Common.Extensions;
using sytevel.Asello.Client;
using sytevel.Asello.Client.Abstractions;
using sytevel.Asello.Client.Enums;
using sytevel.Asello.Client.Messages;
using sytevel.Asello.Client.Requests;
using sytevel.Common.SYREVAN.Daten;

namespace sytevel.Core.bl.XPO.TZalravia.IN
{
  /// <summary>
  /// ParentTable inheritance stores these fields as extra columns in the table of _Document instead
  /// of a separate invoice table.
  /// </summary>
  [DBObjectType(ClassID = "661")]
  [MapInheritance(MapInheritanceType.ParentTable)]
  public class Invoice : _Document
  {
    #region ObjectProperties

    #region FixedFields

    private string addingIdentifier;

    [Persistent("AddingIdentifier")]
    [Size(100)]
    public string AddingIdentifier
    {
      get => addingIdentifier;
      // SetPropertyValue stores the value and raises XPO's change notification, so the session
      // sees the object as modified; every property below follows this pattern.
      set => SetPropertyValue("AddingIdentifier", ref addingIdentifier, value);
    }

    /// <summary>
    /// Only the DBSet attribute with index 3 matters here; the value stays empty, next to
    /// REMINDERSET (1) and CASES (2) further down.
    /// </summary>
    [DBSet("LINESET", 3)]
    protected string lineSetDummy = string.Empty;

    /// <summary>
    /// Amounts are nullable, so null means "not set" rather than zero; Kassieren reads
    /// Expenses.Value and Total.Value directly, which throws InvalidOperationException when they
    /// are null.
    /// </summary>
    private decimal? totalExclusiveTax;

    [Persistent("TotalExclusiveTax")]
    public decimal? TotalExclusiveTax
    {
      get => totalExclusiveTax;
      set => SetPropertyValue("TotalExclusiveTax", ref totalExclusiveTax, value);
    }

    private decimal? copayments;

    [Persistent("CoPayments")]
    public decimal? CoPayments
    {
      get => copayments;
      set => SetPropertyValue("CoPayments", ref copayments, value);
    }

    private int? invoicenoNumeric;

    [Persistent("InvoicenoNumeric")]
    public int? InvoicenoNumeric
    {
      get => invoicenoNumeric;
      set => SetPropertyValue("InvoicenoNumeric", ref invoicenoNumeric, value);
    }

    private string layoutFile;

    /// <summary>
    /// Size(12) limits the column, and thus the stored layout name, to 12 characters.
    /// </summary>
    [Persistent("LayoutFile")]
    [Size(12)]
    public string LayoutFile
    {
      get => layoutFile;
      set => SetPropertyValue("LayoutFile", ref layoutFile, value);
    }

    private string _mlaFileName;

    /// <summary>
    /// Not persisted, so the value is lost on reload even though SetPropertyValue still raises
    /// change notification.
    /// </summary>
    [NonPersistent]
    public string MLAFileName
    {
      get => _mlaFileName;
      set => SetPropertyValue("MLAFileName", ref _mlaFileName, value);
    }

    private decimal? tax;

    [Persistent("Tax")]
    public decimal? Tax
    {
      get => tax;
      set => SetPropertyValue("Tax", ref tax, value);
    }

    private decimal? total;

    [Persistent("Total")]
    public decimal? Total
    {
      get => total;
      set => SetPropertyValue("Total", ref total, value);
    }

    private string deliveryInstitutionNo;

    /// <summary>
    /// Size(9) caps the stored institution number at nine characters.
    /// </summary>
    [Persistent("DeliveryInstitutionNo")]
    [Size(9)]
    public string DeliveryInstitutionNo
    {
      get => deliveryInstitutionNo;
      set => SetPropertyValue("DeliveryInstitutionNo", ref deliveryInstitutionNo, value);
    }

    private decimal? casePayments;

    [Persistent("CasePayments")]
    public decimal? CasePayments
    {
      get => casePayments;
      set => SetPropertyValue("CasePayments", ref casePayments, value);
    }

    private decimal? expenses;

    [Persistent("Expenses")]
    public decimal? Expenses
    {
      get => expenses;
      set => SetPropertyValue("Expenses", ref expenses, value);
    }

    private DateTime? clearingDate = null;

    /// <summary>
    /// The "date" column type keeps only the calendar date, so any time part assigned here is not
    /// saved.
    /// </summary>
    [Persistent("ClearingDate")]
    [DbType("date")]
    public DateTime? ClearingDate
    {
      get => clearingDate;
      set => SetPropertyValue("ClearingDate", ref clearingDate, value);
    }

    /// <summary>
    /// Kassieren opens the COM prototype with UserKey.Value, and GetInvoiceNo builds a fallback
    /// number from it.
    /// </summary>
    private int? userKey;

    [Persistent("UserKey")]
    public int? UserKey
    {
      get => userKey;
      set => SetPropertyValue("UserKey", ref userKey, value);
    }

    private DateTime? factorDate = null;

    [Persistent("FactorDate")]
    [DbType("date")]
    public DateTime? FactorDate
    {
      get => factorDate;
      set => SetPropertyValue("FactorDate", ref factorDate, value);
    }

    /// <summary>
    /// Constant 2, not stored; no setter exists.
    /// </summary>
    [NonPersistent]
    public int FlowMaxState => 2;

    private ReadOnlyInstitution agent;

    /// <summary>
    /// XPO pairs this reference with the collection on the other class that carries the same
    /// association name.
    /// </summary>
    [Association("INInvoice_Agent")]
    public ReadOnlyInstitution Agent
    {
      get => agent;
      set => SetPropertyValue("Agent", ref agent, value);
    }

    private ReadOnlyInstitution factor;

    [Association("INInvoice_Factor")]
    public ReadOnlyInstitution Factor
    {
      get => factor;
      set => SetPropertyValue("Factor", ref factor, value);
    }

    private _Layout reminderLayoutPrefs;

    [Association("INInvoice_ReminderLayoutPrefs")]
    public _Layout ReminderLayoutPrefs
    {
      get => reminderLayoutPrefs;
      set => SetPropertyValue("ReminderLayoutPrefs", ref reminderLayoutPrefs, value);
    }

    private Pocket pocket;

    [Association]
    public Pocket Pocket
    {
      get => pocket;
      set => SetPropertyValue("Pocket", ref pocket, value);
    }

    #endregion

    #region SetFields

    /// <summary>
    /// GetCollection loads the associated rows lazily on first access and keeps the back reference
    /// in sync when items are added.
    /// </summary>
    [Association]
    [DBSet("REMINDERSET", 1)]
    public XPCollection<Reminder> ReminderSet => GetCollection<Reminder>("ReminderSet");

    [Association]
    [DBSet("CASES", 2)]
    public XPCollection<_InvoiceCase> Cases => GetCollection<_InvoiceCase>("Cases");

    [Association]
    public XPCollection<Salary> Salaries => GetCollection<Salary>("Salaries");

    #endregion

    #region NonPersistent

    /// <summary>
    /// Window handle kept as an int; Kassieren casts it to IntPtr to own the target selection
    /// dialog.
    /// </summary>
    [NonPersistent]
    public int ParentWindowHandle
    {
      get;

      set;
    }

    #endregion

    #endregion

    public Invoice(Session session)
        : base(session)
    {
    }

    #region ObjectMethods

    /// <summary>
    /// The result is true in three cases. A closed invoice of the
    /// 302T/302E/302E_EXT/AI_Normal/default types qualifies when CompanyPrefs has an Agent and no
    /// case is excluded. A closed PI_SimpleTransit invoice with an Insurance pay master qualifies
    /// on the same test. Any other invoice, including listed types whose FlowState is not 0,
    /// qualifies when it has an Agent of its own.
    /// </summary>
    public virtual bool IsInvoiceOfAbrechnungsdienst()
    {
      var OK = false;

      if ((DocumentType == DocumentType.II_302T | DocumentType == DocumentType.II_302E | DocumentType == DocumentType.II_302E_EXT |
           DocumentType == DocumentType.AI_Normal | DocumentType == default(DocumentType)) && FlowState == 0) // closed
      {
        // An excluded case is one whose ClassID is found in the ExcludedCaseTypes text. Example:
        // if ExcludedCaseTypes contains a case's ClassID, excluded is true and OK stays false even
        // though an agent exists.
        if (CompanyPrefs != null && CompanyPrefs.Agent != null)
        {
          // at least one case is excluded ...
          var excluded = string.IsNullOrEmpty(CompanyPrefs.ExcludedCaseTypes) == false &&
                         Cases.Where(p => CompanyPrefs.ExcludedCaseTypes.Contains(p.ClassID)).Count() > 0;

          OK = !excluded;
        }
      }
      else if (DocumentType == DocumentType.PI_SimpleTransit && FlowState == 0) // closed
      {
        if (PayMaster.IsInstanceOf(typeof(Insurance)))
        {
          if (CompanyPrefs != null && CompanyPrefs.Agent != null)
          {
            // at least one case is excluded ...
            var excluded = string.IsNullOrEmpty(CompanyPrefs.ExcludedCaseTypes) == false &&
                           Cases.Where(p => CompanyPrefs.ExcludedCaseTypes.Contains(p.ClassID)).Count() > 0;

            OK = !excluded;
          }
        }
      }
      else if (Agent != null)
      {
        OK = true;
      }

      logger.Debug("IsInvoiceOfAbrechnungsdienst - Invoice: '{0}', DocumentType: '{1}', Result: '{2}'", UOID, DocumentType, OK);

      return OK;
    }

    /// <summary>
    /// One NLog logger shared by all instances; it writes the debug traces of the methods here.
    /// </summary>
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Requires a running WPF Application. The host application must also implement
    /// ICOMControllerApp, because its MessageBoxService is used when several transfer targets
    /// exist.
    /// </summary>
    public void Kassieren()
    {
      if (Application.Current == null)
      {
        throw new ApplicationException($"Der Automation Server ist nicht verfügbar.");
      }

      var application = Application.Current as ICOMControllerApp;
      var apiKey = Company.GetDICompanyPreferences()?.AselloApiKey;

      // Without an API key, the hardware-key fallback is tried; success ends the call, and failure
      // is reported as a missing key.
      if (string.IsNullOrEmpty(apiKey))
      {
        // Fallback: Call gui open in hw-key
        if (AselloClient.OpenTSEDocument())
        {
          return;
        }

        throw new InvalidOperationException("Es wurde kein ApiKey für die Asello Kasse hinterlegt.");
      }
      else
      {
        // - Ermittle das richtige Kassengerät zum Verbuchen des Beleges
        // - Hole die Überleitungs-Ziele und lasse bei mehreren den Benutzer auswählen
        // - Buche den Beleg im Asello Kassen-System und im Einsatz
        // - Öffne den Beleg in der Asello Anwendung auf dem Gerät

        var aselloGeraete = Task.Run(async () => await AselloClient.GetGeraeteAsync(apiKey).ConfigureAwait(false)).GetAwaiter().GetResult();

        // The async client calls are wrapped in Task.Run and waited with GetResult. That blocks
        // the caller but runs the awaits off the UI synchronization context, so their
        // continuations cannot deadlock on it.
        IGeraeteResponse aselloGeraet = null;

        if (aselloGeraete.Count() == 0)
        {
          throw new InvalidOperationException("Es konnten keine verbundenden Geräte ermittelt werden." + Environment.NewLine + "Bitte starten Sie Ihre Asello Anwendung.");
        }

        // Both machine name variants are read once and used for the three device lookups below.
        var remoteClientName = RemoteDesktopServicesHelper.GetClientMachineName(true);
        var clientName = RemoteDesktopServicesHelper.GetClientMachineName(false);

        // Matching tries the remote client name, then the local client name against ClientName,
        // then the local name against Bezeichnung. The first hit wins, and devices with a null
        // ClientName are skipped in the first two passes.
        aselloGeraet = aselloGeraete.FirstOrDefault(g => g.ClientName?.Equals(remoteClientName, StringComparison.OrdinalIgnoreCase) ?? false);

        if (aselloGeraet == null)
        {
          aselloGeraet = aselloGeraete.FirstOrDefault(g => g.ClientName?.Equals(clientName, StringComparison.OrdinalIgnoreCase) ?? false);
        }

        if (aselloGeraet == null)
        {
          aselloGeraet = aselloGeraete.FirstOrDefault(g => g.Bezeichnung.Equals(clientName, StringComparison.OrdinalIgnoreCase));
        }

        if (aselloGeraet == null)
        {
          // Both client name slots log clientName, because it is also the value compared against
          // Bezeichnung.
          logger.Debug("Kassieren -> RemoteClientName: '{0}', ClientName: '{1}', Bezeichnung: '{2}'", remoteClientName, clientName, clientName);
          throw new InvalidOperationException("Es konnte kein verbundendes Gerät mit dem Namen '" + clientName + "' ermittelt werden." + Environment.NewLine + "Bitte starten Sie Ihre Asello Anwendung.");
        }

        // Transfer targets are requested for this company's institution number and the data
        // layer's registration number.
        var request = new UeberleitungsZieleRequest()
        {
          ApiKey = apiKey,
          IK = Company.InstitutionNo,
          RegistrierNr = GetDataLayer().AccountInfo.Registration,
        };

        var ziele = Task.Run(async () => await AselloClient.GetUeberleitungsZieleAsync(request).ConfigureAwait(false)).GetAwaiter().GetResult();

        IUeberleitungsZielMessage ziel = null;

        // Zero targets is an error. Several open a selection dialog, where cancelling returns
        // without posting anything. Exactly one is taken directly.
        if (ziele.Count() == 0)
        {
          throw new InvalidOperationException("Es konnten keine Überleitungsziele ermittelt werden.");
        }
        else if (ziele.Count() > 1)
        {
          var result = application.COMController.MessageBoxService.ShowExtended((IntPtr)ParentWindowHandle, "UeberleitungsZielAuswahlMessageBoxView", null, ziele, string.Empty, "Überleitungsziel auswählen", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);

          if (result?.MessageBoxResult == MessageBoxResult.OK)
          {
            // The dialog returns the chosen target as the first element of its extended results.
            ziel = (IUeberleitungsZielMessage)((List<object>)result.ExtendedResults)[0];
          }
          else
          {
            return;
          }
        }
        else
        {
          ziel = ziele.SingleOrDefault();
        }

        if (ziel == null)
        {
          throw new InvalidOperationException("Es wurde kein Überleitungsziel ausgewählt.");
        }

        // One GUID links the Asello receipt (UeberleitungId) with the local account entry, whose
        // description ends with the same GUID.
        var überleitungsArgs = Guid.NewGuid();

        var betrag = default(decimal);
        var bezeichnung = string.Empty;
        var beschreibung = string.Empty;
        var auslöser = string.Empty;
        var notiz = string.Empty;

        // A set balance is posted as a charge with trigger "F". Otherwise a reversal with trigger
        // "G" is posted for the negated Expenses (PI_SimpleTransit) or negated Total. Example:
        // Total 120.50 gives betrag -120.50.
        if (Balance != null)
          if (Balance.Value.IsNull() == false)
          {
            betrag = Balance.Value;
            bezeichnung = "Rechnung " + this.InvoiceNo;
            beschreibung = "Überleitung (Asello)";
            auslöser = "F";
          }

        if (Balance == null || Balance.Value.IsNull())
        {
          if (this.DocumentType == DocumentType.PI_SimpleTransit)
          {
            betrag = this.Expenses.Value * -1;
            bezeichnung = "Storno: Rechnung " + this.InvoiceNo;
            beschreibung = "Storno Überleitung (Asello)";
            auslöser = "G";
          }
          else
          {
            betrag = this.Total.Value * -1;
            bezeichnung = "Storno: Rechnung " + this.InvoiceNo;
            beschreibung = "Storno Überleitung (Asello)";
            auslöser = "G";
          }
        }

        // The GUID is appended to the local entry's description only; the Asello request below
        // sends an empty Beschreibung.
        beschreibung += Environment.NewLine + überleitungsArgs.ToString();

        // The note always starts with the pay master's key in parentheses. Example: key 4711 and
        // invoice R-100 give "(4711) / Rechnung R-100"; without a pay master it becomes "() /
        // Rechnung R-100".
        var topicNotiz = "(" + PayMaster?.UserKey + ") / ";

        if (!string.IsNullOrEmpty(topicNotiz))
        {
          notiz = topicNotiz;
        }

        notiz += bezeichnung;

        // Kasse needs the concrete UeberleitungsZielMessage type, so the chosen target is cast
        // from the interface.
        var belegRequest = new BelegRequest()
        {
          Bezeichnung = bezeichnung,
          Beschreibung = string.Empty,
          Betrag = betrag,
          IK = Company.InstitutionNo,
          RegistrierNr = GetDataLayer().AccountInfo.Registration,
          UeberleitungId = überleitungsArgs,
          Kasse = (UeberleitungsZielMessage)ziel,
          ApiKey = apiKey,
          Notiz = notiz,
        };

        // The Asello receipt is created before the local entry, and nothing in this method removes
        // it if the prototype steps below throw.
        var belegResult = Task.Run(async () => await AselloClient.CreateBonAsync(belegRequest).ConfigureAwait(false)).GetAwaiter().GetResult();

        if (belegResult != null)
        {
          // - Füge Sammler bzw. PI-Simple-Transit-Einsatz dem Asello Beleg hinzu.
          using (var amApplication = new pfcAMApplication())
          using (var prototype = amApplication.GetPrototype())
          {
            // Opening uses UserKey.Value, so an invoice without a UserKey fails here with
            // InvalidOperationException.
            if (!prototype.Open(this.UserKey.Value))
            {
              throw new TZalraviaException(prototype.ErrorMessage);
            }

            // The amount is passed in cents. Example: -120.50 becomes -12050; Convert.ToInt32
            // rounds half cents to the nearest even integer.
            if (!prototype.AddAccountEntry("blcINAutomaticAccountEntry", auslöser, Convert.ToInt32(betrag * 100), beschreibung))
            {
              throw new TZalraviaException(prototype.ErrorMessage);
            }
          }
        }
        else
        {
          throw new InvalidOperationException("Der Beleg konnte im Asello Kassen-System nicht gebucht werden.");
        }

        // The receipt is opened on the device found above, using the BelegId returned by the
        // booking.
        var openAselloSuccessResult = Task.Run(async () => await AselloClient.OpenAselloGUI(apiKey, aselloGeraet.Id, belegResult.BelegId.ToString()).ConfigureAwait(false)).GetAwaiter().GetResult();

        if (!openAselloSuccessResult)
        {
          throw new InvalidOperationException($"Fehler beim aufruf des Belegs '{belegResult.UeberleitungId}' in der Asello Anwendung für das Gerät '{aselloGeraet.Bezeichnung}'.");
        }
      }
    }

    /// <summary>
    /// Single quotes are removed and the text is split on semicolons. At least eight parts are
    /// required, the first being the script file and the next seven the class IDs named in the
    /// format comment below; further parts are ignored. Example: "s.sql;1;2;3;4;5;6;7" binds
    /// CID_blcINPrototype to "1".
    /// </summary>
    public void ExecuteSQLScriptFromTZalravia(string arguments)
    {
      ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(arguments, nameof(arguments));

      var args = arguments.Replace("'", "").Split(';');

      logger.Debug("ExecuteSQLScriptFromTZalravia -> '{0}'", arguments);

      // Format: Dokument_Prototyp_Einsatz_Position_Rechnung_Geldkonto_Sammler_Zwischensumme;CID_blcINPrototype;CID_blcINTitle;CID_blcINPosition;CID_blcINTaxTotal;CID_blcINTotal;CID_blcINJournal;CID_blcINSubTotal

      if (args.Length < 8)
      {
        // ThrowIf is called with true, so fewer than eight parts always end in an exception.
        ExceptionFactory.ThrowIf(true, "Die Argumente '{0}' sind ungültig.", arguments);
      }

      var sqlScriptFile = args[0];

      var scriptApp = new DBScriptFile(GetDataLayer());

      scriptApp.ReadScriptFile(sqlScriptFile);

      // The script receives this invoice's UOID as INVOICE, so the script should run only after
      // the invoice has its identifier.
      scriptApp.AddParameter("INVOICE", UOID);
      scriptApp.AddParameter("CID_blcINPrototype", args[1]);
      scriptApp.AddParameter("CID_blcINTitle", args[2]);
      scriptApp.AddParameter("CID_blcINPosition", args[3]);
      scriptApp.AddParameter("CID_blcINTaxTotal", args[4]);
      scriptApp.AddParameter("CID_blcINTotal", args[5]);
      scriptApp.AddParameter("CID_blcINJournal", args[6]);
      scriptApp.AddParameter("CID_blcINSubTotal", args[7]);

      scriptApp.ExecuteScript();

      logger.Debug("ExecuteSQLScriptFromTZalravia -> Script: '{0}' Done.", sqlScriptFile);
    }

    /// <summary>
    /// The query joins the invoice's cases to their single-case proofs and stops at the first price
    /// list whose ErsteAbrechnungAb is later than today. A start date equal to today passes.
    /// </summary>
    public void VerifyInvoice()
    {
      // Rechnungen mit Einzelfallnachweisen, deren Preisliste erst ab einem künftigen Datum (ErsteAbrechnungAb)
      // abgerechnet werden darf, dürfen nicht abgerechnet werden.

      var invoiceCaseQuery = Session.Query<_InvoiceCase>().Where(ic => ic.Invoice == this);

      var priceList = (from ic in invoiceCaseQuery
                       from e in ic.Einzelfallnachweise
                       where e.Preisliste != null &&
                             e.Preisliste.ErsteAbrechnungAb != null &&
                             e.Preisliste.ErsteAbrechnungAb > DateTime.Today
                       select e.Preisliste).FirstOrDefault();

      var result = priceList != null;

      // When no such price list exists, result is false and nothing is thrown; otherwise the
      // message names its UserKey and start date.
      ExceptionFactory.ThrowIf(result,
        "Die Rechnungen enthält Verordnungen welche die Preisliste '{0}' verwenden. Diese Preise können erst ab dem '{1}' abgerechnet werden. ",
        priceList?.UserKey, priceList?.ErsteAbrechnungAb?.ToShortDateString());
    }

    /// <summary>
    /// A stored InvoiceNo always wins. Otherwise a billing-service invoice with CompanyPrefs gets
    /// "Q" + Right(4) of the debit account + Right(5) of the zero-padded UserKey. In all remaining
    /// cases the result is empty.
    /// </summary>
    public string GetInvoiceNo()
    {
      var invoiceNo = string.Empty;

      if (!string.IsNullOrEmpty(InvoiceNo))
      {
        invoiceNo = InvoiceNo;
      }
      else if (IsInvoiceOfAbrechnungsdienst())
      {
        if (CompanyPrefs != null)
        {
          // Example: UserKey 1234 pads to "0000001234"; a null UserKey converts to "" and pads to
          // "0000000000".
          var userKey = Convert.ToString(UserKey).PadLeft(10, '0');

          invoiceNo = "Q" + CompanyPrefs.DebitAccount.Right(4) + userKey.Right(5);
        }
      }

      return invoiceNo;
    }

    /// <summary>
    /// Does nothing when Company is null. Otherwise the managing company is required, and its
    /// layout for this DocumentType, its remittance layout and its company preferences are copied
    /// onto the invoice.
    /// </summary>
    public void SetPreferences()
    {
      // a) Company not null
      // b) calculate managing company and take its layouts and preferences

      try
      {
        if (Company != null)
        {
          var ipManagingCompany = Company.GetManagingCompany();

          if (ipManagingCompany == null)
          {
            throw new InvalidOperationException($"Für den Betrieb '{Company.DisplayCaption}' ist kein Abrechnungsbetrieb hinterlegt.");
          }

          var layoutPrefs = new XPQuery<_Layout>(Session);

          // Only the first layout matching the managing company and this document type is used;
          // with none, PrintRemittance and the layout references stay unchanged.
          var documentLayout = layoutPrefs.Where(layout => layout.Company == ipManagingCompany && layout.DocumentType == DocumentType).FirstOrDefault();

          if (documentLayout != null)
          {
            PrintRemittance = documentLayout.PrintRemittance;

            // Relies on enum order: every value from Reminder_1 upward counts as a reminder
            // layout.
            if (DocumentType >= DocumentType.Reminder_1)
            {
              ReminderLayoutPrefs = documentLayout;
            }
            else
            {
              LayoutPrefs = documentLayout;
            }
          }

          var remittLayout = layoutPrefs.Where(layout => layout.Company == ipManagingCompany && layout.DocumentType == DocumentType.Remittance).FirstOrDefault();

          if (remittLayout != null)
          {
            RemittanceLayoutPrefs = remittLayout;
          }

          if ((Company != null) && (Company.GetManagingCompany() != null))
          {
            // CompanyPrefs is replaced on each call, which in turn changes what
            // IsInvoiceOfAbrechnungsdienst and GetInvoiceNo compute.
            CompanyPrefs = Company.GetManagingCompany().GetCompanyPreferences();
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Names are delivered only through the out parameters; ok is never set to true, so the return
    /// value is false on every path. Document types not listed leave both names empty.
    /// </summary>
    public bool GetReportDefinitionFiles(DocumentType documentType, out string reportFile1, out string reportFile2)
    {
      var ok = false;

      reportFile1 = string.Empty;
      reportFile2 = string.Empty;

      try
      {
        switch (documentType)
        {
          case DocumentType.II_Paper:
            reportFile1 = "INII";
            reportFile2 = "";
            break;
          case DocumentType.II_302T:
            reportFile1 = "INII302T";
            reportFile2 = "INIIAPDX";
            break;
          case DocumentType.II_302E:
            reportFile1 = "INII302E";
            reportFile2 = "INIIAPDX";
            break;
          case DocumentType.II_302E_EXT:
            reportFile1 = "INII302X";
            reportFile2 = "INIIAPDX";
            break;
          case DocumentType.II_LVA:
            reportFile1 = "INIILINR";
            reportFile2 = "";
            break;
          case DocumentType.II_BFA:
            reportFile1 = "INIIBFA";
            reportFile2 = "INIIAPBF";
            break;
          case DocumentType.II_Single:
            reportFile1 = "INIILINR";
            reportFile2 = "";
            break;
          case DocumentType.AI_Normal:
            reportFile1 = "INAI";
            reportFile2 = "";
            break;
          case DocumentType.AI_EAP:
            reportFile1 = "INAIEAP";
            reportFile2 = "";
            break;
          case DocumentType.PI_Normal:
          case DocumentType.PI_Lapse:
            reportFile1 = "INPI";
            reportFile2 = "";
            break;
          case DocumentType.PI_SimpleTransit:
            reportFile1 = "INCOPAYI";
            reportFile2 = "";
            break;
          case DocumentType.PI_Linear:
            reportFile1 = "INIILINR";
            reportFile2 = "";
            break;
          case DocumentType.DPSC:
            reportFile1 = "INDPSC";
            reportFile2 = "";
            break;
          case DocumentType.CS_Independent:
            reportFile1 = "INCSIND";
            reportFile2 = "";
            break;
          case DocumentType.CS_Employee:
            reportFile1 = "INCSEMPL";
            reportFile2 = "";
            break;
          case DocumentType.Reminder_1:
          case DocumentType.Reminder_2:
          case DocumentType.Reminder_3:
          case DocumentType.Reminder_4:
            reportFile1 = "INRMDR";
            reportFile2 = "";
            break;
          case DocumentType.FeeAgreement:
            reportFile1 = "ICFEEAGR";
            reportFile2 = "";
            break;
          case DocumentType.CoPaymentDemand:
            reportFile1 = "ICCOPAYD";
            reportFile2 = "";
            break;
        }

        // ".RPT" is added only to non-empty names. Example: II_302T yields "INII302T.RPT" and
        // "INIIAPDX.RPT", while II_Paper yields "INII.RPT" and "".
        if (string.IsNullOrEmpty(reportFile1) == false)
        {
          reportFile1 = reportFile1 + ".RPT";
        }

        if (string.IsNullOrEmpty(reportFile2) == false)
        {
          reportFile2 = reportFile2 + ".RPT";
        }
      }
      catch (Exception)
      {
        throw;
      }

      return ok;
    }

    #endregion

  }
}
