/*
 * Maps one appointment record from the TERMINE table to an XPO object and exposes it to the
 * scheduler through the ITermin interface. OnLoaded derives the non-persistent AppointmentType
 * from the stored codes. That type then drives the display text in Bezeichnung, the group
 * participant queries and ITermin.Terminart. Several lookups are resolved on first access and kept
 * in fields: provider, patient, documentation entry and preferences. Mitarbeiter builds on
 * MitarbeiterInfo, and Patient and Mitarbeiter query TZalraviaUnitOfWork instead of the object's
 * own Session. A metadata rule ties Duration to the summed Classifications durations, and
 * OnDurationChanged revalidates those classifications.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Daten;
using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Core.Xpo.DataAnnotations.MetadataBuilders;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;
using sytevel.Common.SYREVAN.Daten.Extensions;
using sytevel.Common.SYREVAN.Daten.Kartei;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using sytevel.Common.SYREVAN.Daten.Terminplanung.Enumerationen;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.PF;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Converters;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [DSGVOExport("Termin")]
    [Persistent("TERMINE")]
    public class Appointment : SchedulerEntity, ITermin, IEntity
    {
        #region ITermin

        /// <summary>
        /// Registers an instance rule on Duration. Validation fails when the summed durations of
        /// the loaded classifications exceed the appointment's duration. For example,
        /// classifications of 30 and 20 give 50, so a Duration of 45 fails and a Duration of 50
        /// passes.
        /// </summary>
        public static void BuildMetadata(XPMetadataBuilder<Appointment> builder)
        {
            builder.Property(x => x.Duration).MatchesInstanceRule(
                (p, x) =>
                {
                    // The check runs only when the collection is already loaded. A null or
                    // unloaded collection always passes, so validating Duration does not load the
                    // classifications.
                    if (x.Classifications != null && x.Classifications.IsLoaded)
                    {
                        var summe = x.Classifications.Sum(ac => (int)ac.Duration);

                        // If Duration is null, the lifted comparison is false, so any
                        // classification sum is accepted.
                        if (summe > x.Duration)
                        {
                            return false;
                        }
                    }

                    return true;
                }, 
                    (p, x) => "Die Gesamtdauer der Klassifikation kann nicht höher als die Termindauer sein.");
        }

        string IEntity.ID => this.Identity;
        
        string ITermin.StandortID => StandortID;

        string ITermin.StandortKurzbezeichnung => StandortKurzbezeichnung;

        IStandort ITermin.Standort => Standort;

        string ITermin.Text => Bezeichnung;

        string ITermin.Info => Information;

        bool? ITermin.IsAbgesagt => IsCanceled;

        /// <summary>
        /// Maps the three-state confirmation status: Bestaetigt gives true, Storniert gives false,
        /// and every other status gives null.
        /// </summary>
        bool? ITermin.IsBestaetigt
        {
            get
            {
                switch (BestaetigungsStatus)
                {
                    case BestaetigungsStatus.Bestaetigt: return true;
                    case BestaetigungsStatus.Storniert: return false;
                    default: return null;
                }
            }
        }

        string ITermin.Leistung => ServiceUserKey;

        string ITermin.LeistungMitarbeiterText => Leistung?.ProviderCaption;

        string ITermin.LeistungPatientenText => Leistung?.PatientCaption;

        string ITermin.BackgroundColor => BackgroundColor;

        string ITermin.FontColor => FontColor;

        string ITermin.Zeitraum => this.GetDisplayZeitraum();

        DateTime? ITermin.StartDateTime => StartDateTime;

        /// <summary>
        /// An appointment that starts and ends at midnight (only hours and minutes are checked) and
        /// ends on a different weekday is reported as ending one second earlier. For example, Mon
        /// 00:00 to Wed 00:00 becomes Tue 23:59:59. A span of exactly seven days keeps the same
        /// weekday and is returned unchanged.
        /// </summary>
        DateTime? ITermin.EndDateTime
        {
            get
            {
                if (StartDateTime.HasValue && EndDateTime.HasValue
                    && EndDateTime.Value.DayOfWeek != StartDateTime.Value.DayOfWeek 
                    && StartDateTime.Value.TimeOfDay.Hours == 0 
                    && StartDateTime.Value.TimeOfDay.Minutes == 0 
                    && EndDateTime.Value.TimeOfDay.Hours == 0 
                    && EndDateTime.Value.TimeOfDay.Minutes == 0)
                {
                    return EndDateTime.Value.AddSeconds(-1);
                }

                return EndDateTime;
            }
        }
        IPatient ITermin.Patient => Patient;

        IMitarbeiter ITermin.Mitarbeiter => Mitarbeiter;

        /// <summary>
        /// No recurrence rule is stored for these appointments, so callers always get an empty
        /// string.
        /// </summary>
        string ITermin.Wiederholungsregel => string.Empty;

        string ITermin.MitarbeiterKurzbezeichnung => ProviderUserKey;

        string ITermin.PatientID => PatientUOID;

        /// <summary>
        /// Depends only on PatientUOID being set, not on whether the Patient lookup finds a record.
        /// </summary>
        bool ITermin.HasPatient => string.IsNullOrEmpty(PatientUOID) == false;

        bool ITermin.HasDokumentation => string.IsNullOrEmpty(DokumentationID) == false;

        IDokumentation ITermin.Dokumentation => Dokumentation;
        
        /// <summary>
        /// A plain numeric cast, so it relies on AppointmentType and Terminart having matching
        /// underlying values.
        /// </summary>
        Terminart ITermin.Terminart => (Terminart)this.AppointmentType;

        string ITermin.Absagegrund => CancelReason;

        /// <summary>
        /// This and the next three members return null, not an empty sequence or zero, unless the
        /// appointment is a GroupContainer with GruppenInfo set.
        /// </summary>
        IEnumerable<IPatient> ITermin.Teilnehmer => GetTeilnehmer();

        IEnumerable<ITermin> ITermin.TeilnehmerTermine => GetTeilnehmerTermine();

        bool ITermin.HasTeilnehmer => HasTeilnehmer();

        int? ITermin.TeilnehmerAnzahl => GetTeilnehmerAnzahl();

        int? ITermin.TeilnehmerMaximal => GetTeilnehmerMaximal();

        #endregion

        #region Konstruktor

        public Appointment(Session session) : base(session) { }
        
        #endregion

        #region Persistent/NonPersistent

        /// <summary>
        /// Persisted under the property name, because no column name is given.
        /// </summary>
        DateTime? startDateTime;
        [Persistent]
        public DateTime? StartDateTime
        {
            get { return startDateTime; }
            set { SetPropertyValue<DateTime?>(nameof(StartDateTime), ref startDateTime, value); }
        }

        DateTime? endDateTime;
        [Persistent]
        public DateTime? EndDateTime
        {
            get { return endDateTime; }
            set { SetPropertyValue<DateTime?>(nameof(EndDateTime), ref endDateTime, value); }
        }

        string patientCode;
        [Persistent("PAT_CODE"), Size(12)]
        public string PatientCode
        {
            get { return patientCode; }
            set { SetPropertyValue<string>(nameof(PatientCode), ref patientCode, value); }
        }

        /// <summary>
        /// Stored as a date-only column, so any time part is not kept in the database.
        /// </summary>
        DateTime? startDate; 
        [Persistent("DATUM"), DbType("date"), DSGVOExport("Datum")]
        public virtual DateTime? StartDate
        {
            get { return startDate; }
            set { SetPropertyValue<DateTime?>(nameof(StartDate), ref startDate, value); }
        }

        string startTime;
        [Persistent("UHRZEIT"), Size(5)]
        public string StartTime
        {
            get { return startTime; }
            set { SetPropertyValue<string>(nameof(StartTime), ref startTime, value); }
        }

        string manualEndTime;
        [Persistent("MAN_BIS"), Size(5)]
        public string ManualEndTime
        {
            get { return manualEndTime; }
            set { SetPropertyValue<string>(nameof(ManualEndTime), ref manualEndTime, value); }
        }
                
        string serviceUserKey;
        [Persistent("LEISTUNG"), Size(5)]
        public string ServiceUserKey
        {
            get { return serviceUserKey; }
            set { SetPropertyValue<string>(nameof(ServiceUserKey), ref serviceUserKey, value); }
        }

        string placeUserKey;
        [Persistent("ORT"), Size(5)]
        public string PlaceUserKey
        {
            get { return placeUserKey; }
            set { SetPropertyValue<string>(nameof(PlaceUserKey), ref placeUserKey, value); }
        }

        string providerUserKey;
        [Persistent("HERKUNFT"), Size(3)]
        public string ProviderUserKey
        {
            get { return providerUserKey; }
            set { SetPropertyValue<string>(nameof(ProviderUserKey), ref providerUserKey, value); }
        }

        int? duration;
        /// <summary>
        /// Converted by DurationIntValueConverter between the column value and the int? seen by
        /// callers. The validation rule and OnDurationChanged both read this value.
        /// </summary>
        [ValueConverter(typeof(DurationIntValueConverter)), Persistent("DAUER")]
        public int? Duration
        {
            get { return duration; }
            set { SetPropertyValue<int?>(nameof(Duration), ref duration, value); }
        }

        string resources;
        [Persistent("RESOURCES"), Size(100)]
        public string Resources
        {
            get { return resources; }
            set { SetPropertyValue<string>(nameof(Resources), ref resources, value); }
        }

        string week;
        [Persistent("WOCHE"), Size(7)]
        public string Week
        {
            get { return week; }
            set { SetPropertyValue<string>(nameof(Week), ref week, value); }
        }

        string planCode;
        [Persistent("PLAN_CODE"), Size(12)]
        public string PlanCode
        {
            get { return planCode; }
            set { SetPropertyValue<string>(nameof(PlanCode), ref planCode, value); }
        }

        string termCode;
        [Persistent("TERM_CODE"), Size(12)]
        public string TermCode
        {
            get { return termCode; }
            set { SetPropertyValue<string>(nameof(TermCode), ref termCode, value); }
        }

        string mutCode;
        [Persistent("MUT_CODE"), Size(12)]
        public string MutCode
        {
            get { return mutCode; }
            set { SetPropertyValue<string>(nameof(MutCode), ref mutCode, value); }
        }

        string masCode;
        [Persistent("MAS_CODE"), Size(5)]
        public string MasCode
        {
            get { return masCode; }
            set { SetPropertyValue<string>(nameof(MasCode), ref masCode, value); }
        }

        /// <summary>
        /// Links a member appointment to its container. OnLoaded matches this against the
        /// container's PatientCode, and the participant queries match it against
        /// GruppenInfo.GruppenCode.
        /// </summary>
        string groupCode;
        [Persistent("GRP_CODE"), Size(12)]
        public string GroupCode
        {
            get { return groupCode; }
            set { SetPropertyValue<string>(nameof(GroupCode), ref groupCode, value); }
        }

        string patientUOID;
        [Persistent("PATUOID"), Size(12)]
        public string PatientUOID
        {
            get { return patientUOID; }
            set { SetPropertyValue<string>(nameof(PatientUOID), ref patientUOID, value); }
        }

        string information;
        [Persistent("INFO"), Size(30)]
        public string Information
        {
            get { return information; }
            set { SetPropertyValue<string>(nameof(Information), ref information, value); }
        }

        string color;
        /// <summary>
        /// Passed to GetBackgroundColor together with the service colour.
        /// </summary>
        [ValueConverter(typeof(ColorStringIntValueConverter)), Persistent("COLOR")]
        public string Color
        {
            get { return color; }
            set { SetPropertyValue<string>(nameof(Color), ref color, value); }
        }

        bool? isCanceled;
        [Persistent("CANCELED")]
        public bool? IsCanceled
        {
            get { return isCanceled; }
            set { SetPropertyValue<bool?>(nameof(IsCanceled), ref isCanceled, value); }
        }

        DateTime? cancelDate;
        [Persistent("CANCELDATE"), DbType("date")]
        public virtual DateTime? CancelDate
        {
            get { return cancelDate; }
            set { SetPropertyValue<DateTime?>(nameof(CancelDate), ref cancelDate, value); }
        }

        string cancelTime;
        [Persistent("CANCELTIME"), Size(5)]
        public string CancelTime
        {
            get { return cancelTime; }
            set { SetPropertyValue<string>(nameof(CancelTime), ref cancelTime, value); }
        }

        string cancelReason;
        [Persistent("CANCELREASON"), Size(35)]
        public string CancelReason
        {
            get { return cancelReason; }
            set { SetPropertyValue<string>(nameof(CancelReason), ref cancelReason, value); }
        }

        BestaetigungsStatus bestaetigungsStatus;
        /// <summary>
        /// Stored as text of at most four characters through EnumStringValueConverter.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<BestaetigungsStatus>)), Persistent("OK"), Size(4)]
        public BestaetigungsStatus BestaetigungsStatus
        {
            get { return bestaetigungsStatus; }
            set { SetPropertyValue<BestaetigungsStatus>(nameof(BestaetigungsStatus), ref bestaetigungsStatus, value); }
        }

        /// <summary>
        /// Not stored. OnLoaded sets it for loaded records; a newly constructed appointment keeps
        /// the enum default until it is assigned.
        /// </summary>
        AppointmentType appointmentType;

        [NonPersistent]
        public AppointmentType AppointmentType
        {
            get { return appointmentType; }
            set { SetPropertyValue<AppointmentType>(nameof(AppointmentType), ref appointmentType, value); }
        }

        string dokumentationID;
        [Persistent("Dokumentation"), Size(12)]
        public virtual string DokumentationID
        {
            get { return dokumentationID; }
            set { SetPropertyValue(nameof(DokumentationID), ref dokumentationID, value); }
        }

        string _UsedByInvoiceCaseID;
        [Persistent("UsedByInvoiceCase"), Size(12)]
        public string UsedByInvoiceCaseID
        {
            get { return _UsedByInvoiceCaseID; }
            set { SetPropertyValue(nameof(UsedByInvoiceCaseID), ref _UsedByInvoiceCaseID, value); }
        }
        #endregion

        #region Berechnete Properties

        /// <summary>
        /// Employee appointments show only their text in angle brackets. Every other type prefixes
        /// the service key; for example, service "KG" on a group container with 8 places and 5
        /// participants gives "&lt;KG&gt; (3) GroupName".
        /// </summary>
        [NonPersistent]
        public string Bezeichnung
        {
            get
            {
                if (this.AppointmentType == AppointmentType.Employee)
                {
                    return string.Format("<{0}>", GetBezeichnung());
                }

                return string.Format("<{0}> {1}", ServiceUserKey, GetBezeichnung());
            }
        }

        [NonPersistent]
        public string BackgroundColor => this.GetBackgroundColor(Color, Leistung?.Color);

        [NonPersistent]
        public string FontColor => this.GetFontColor();

        /// <summary>
        /// Loaded once by key from TZalraviaUnitOfWork and then kept. A later change of
        /// DokumentationID does not start a new lookup while a value is cached.
        /// </summary>
        PF.Entry dokumentation;
        [NonPersistent]
        public PF.Entry Dokumentation
        {
            get
            {
                if (dokumentation == null && string.IsNullOrEmpty(DokumentationID) == false)
                {
                    dokumentation = TZalraviaUnitOfWork.GetEntityByKey<PF.Entry>(DokumentationID, false);
                }

                return dokumentation;
            }
        }

        /// <summary>
        /// Finds the provider whose UserKey equals ProviderUserKey in the appointment's own
        /// Session. Only a found provider is cached, so a miss repeats the query on every access.
        /// </summary>
        Provider mitarbeiterInfo;
        [NonPersistent]
        public Provider MitarbeiterInfo
        {
            get 
            {
                if (mitarbeiterInfo == null)
                {
                    mitarbeiterInfo = new XPQuery<Provider>(Session).Where(p => p.UserKey == ProviderUserKey).FirstOrDefault();
                }

                return mitarbeiterInfo;
            }
        }

        /// <summary>
        /// A two-step lookup: the provider's UOID from MitarbeiterInfo is used to find the matching
        /// record in TZalraviaUnitOfWork. The result is null when MitarbeiterInfo is null.
        /// </summary>
        TZalravia.DI.Provider mitarbeiter;
        [NonPersistent]
        public TZalravia.DI.Provider Mitarbeiter
        {
            get
            {
                if (mitarbeiter == null && MitarbeiterInfo != null)
                {
                    mitarbeiter = new XPQuery<DI.Provider>(TZalraviaUnitOfWork).Where(p => p.UOID == MitarbeiterInfo.UOID).FirstOrDefault();
                }

                return mitarbeiter;
            }
        }

        /// <summary>
        /// Looks the patient up by PatientUOID in TZalraviaUnitOfWork. A null result is not kept, so
        /// the query is repeated until a patient is found.
        /// </summary>
        DI.Patient patient;
        [NonPersistent]
        public DI.Patient Patient
        {
            get
            {
                if (patient == null)
                {
                    patient = new XPQuery<DI.Patient>(TZalraviaUnitOfWork).Where(p => p.UOID == PatientUOID).FirstOrDefault();
                }

                return patient;
            }
        }

        /// <summary>
        /// Used by the Duration rule in BuildMetadata and by OnDurationChanged to compare against
        /// the appointment's duration.
        /// </summary>
        [Association]
        public XPCollection<AppointmentClassification> Classifications
        {
            get { return GetCollection<AppointmentClassification>(nameof(Classifications)); }
        }

        /// <summary>
        /// Takes the first Preferences record of the session without a filter and caches it once
        /// found.
        /// </summary>
        Preferences vorgaben;
        [NonPersistent]
        public Preferences Vorgaben
        {
            get
            {
                if (vorgaben == null)
                {
                    vorgaben = new XPQuery<Preferences>(Session).FirstOrDefault();
                }

                return vorgaben;
            }
        }

        #endregion

        #region Assoziationen

        /// <summary>
        /// ExplicitLoading with Level 1 asks XPO to load the referenced object one level deep
        /// together with the appointment instead of on first access.
        /// </summary>
        SchedulingCase planungsfall;
        [Persistent("PlanungsfallID"), Association, ExplicitLoading(Level = 1)]
        public SchedulingCase Planungsfall
        {
            get { return planungsfall; }
            set { SetPropertyValue<SchedulingCase>(nameof(Planungsfall), ref planungsfall, value); }
        }

        GruppenInfo gruppenInfo;
        [Persistent("GruppenInfoID"), Association, ExplicitLoading(Level = 1)]
        public GruppenInfo GruppenInfo 
        {
            get { return gruppenInfo; }
            set { SetPropertyValue<GruppenInfo>(nameof(GruppenInfo), ref gruppenInfo, value); }
        }
        
        Service leistung;
        [Persistent("LeistungID"), Association, ExplicitLoading(Level = 1)]
        public Service Leistung
        {
            get { return leistung; }
            set { SetPropertyValue<Service>(nameof(Leistung), ref leistung, value); }
        }

        #endregion

        #region Methoden

        /// <summary>
        /// A group container has participants when at least one appointment lies within its
        /// start-to-end window and carries the group's code. The check runs as an Any query in the
        /// appointment's Session.
        /// </summary>
        public bool HasTeilnehmer()
        {
            if (this.AppointmentType == AppointmentType.GroupContainer && GruppenInfo != null)
            {
                return new XPQuery<Appointment>(Session).Any(t => t.StartDateTime >= StartDateTime && t.EndDateTime <= EndDateTime && t.GroupCode == GruppenInfo.GruppenCode);
            }

            return false;
        }

        /// <summary>
        /// Returns a deferred XPQuery, so every enumeration queries the session again with the
        /// current window and group code.
        /// </summary>
        public IEnumerable<Appointment> GetTeilnehmerTermine()
        {
            if (this.AppointmentType == AppointmentType.GroupContainer && GruppenInfo != null)
            {
                return new XPQuery<Appointment>(Session).Where(t => t.StartDateTime >= StartDateTime && t.EndDateTime <= EndDateTime && t.GroupCode == GruppenInfo.GruppenCode);
            }

            return null;
        }

        /// <summary>
        /// Uses the same window and group-code filter as GetTeilnehmerTermine and projects each
        /// matched appointment to its Patient property.
        /// </summary>
        public IEnumerable<TZalravia.DI.Patient> GetTeilnehmer()
        {
            if (this.AppointmentType == AppointmentType.GroupContainer && GruppenInfo != null)
            {
                return new XPQuery<Appointment>(Session).Where(t => t.StartDateTime >= StartDateTime && t.EndDateTime <= EndDateTime && t.GroupCode == GruppenInfo.GruppenCode).Select(t => t.Patient);
            }

            return null;
        }

        /// <summary>
        /// Counts the same set as GetTeilnehmerTermine. Any other type or a missing GruppenInfo
        /// gives null.
        /// </summary>
        public int? GetTeilnehmerAnzahl()
        {
            if (this.AppointmentType == AppointmentType.GroupContainer && GruppenInfo != null)
            {
                return new XPQuery<Appointment>(Session).Where(t => t.StartDateTime >= StartDateTime && t.EndDateTime <= EndDateTime && t.GroupCode == GruppenInfo.GruppenCode).Count();
            }

            return default(int?);
        }

        /// <summary>
        /// Null when there is no GruppenInfo, whatever the appointment type.
        /// </summary>
        public int? GetTeilnehmerMaximal()
        {
            return this.GruppenInfo?.TeilnehmerMaximal;
        }

        /// <summary>
        /// Builds the text after the prefix in Bezeichnung. Group, AdHocGroup and any other type
        /// not listed fall through to an empty string.
        /// </summary>
        private string GetBezeichnung()
        {
            var bezeichnung = string.Empty;

            if (this.AppointmentType == AppointmentType.GroupContainer)
            {
                if (string.IsNullOrEmpty(GruppenInfo?.Info) == false)
                {
                    // The leading number is the count of free places, maximum minus current
                    // participants; for example, 8 - 5 gives "(3) Name (Info)". If either value is
                    // null the difference is null and formats as "()".
                    bezeichnung = string.Format("({0}) {1} ({2})"
                                                , GetTeilnehmerMaximal() - GetTeilnehmerAnzahl()
                                                , GruppenInfo?.Name
                                                , GruppenInfo?.Info);
                }
                else
                {
                    bezeichnung = string.Format("({0}) {1}"
                                                , GetTeilnehmerMaximal() - GetTeilnehmerAnzahl()
                                                , GruppenInfo?.Name);
                }
            }
            else if (AppointmentType == AppointmentType.AdHocGroupContainer)
            {
                if (string.IsNullOrEmpty(GruppenInfo?.Info) == false)
                {
                    // The Info check above ensures the parentheses only appear when there is extra
                    // text.
                    bezeichnung = GruppenInfo?.Name + " (" + GruppenInfo?.Info + ")";
                }
                else
                {
                    bezeichnung = GruppenInfo?.Name ?? "";
                }

            }
            else if (AppointmentType == AppointmentType.Employee)
            {
                bezeichnung = string.Format("{0}", this.Information);
            }
            else if (this.AppointmentType == AppointmentType.Station)
            {
                bezeichnung = "Station";
            }
            else if (this.AppointmentType == AppointmentType.Select)
            {
                bezeichnung = "Wahltermin";
            }
            else if (this.AppointmentType == AppointmentType.Patient)
            {
                bezeichnung = "Patiententermin";
            }
            else if (this.AppointmentType == AppointmentType.Single)
            {
                // Formats as "Lastname, Firstname". With no Planungsfall this becomes ", ".
                bezeichnung = string.Format("{0}, {1}", Planungsfall?.Lastname, Planungsfall?.Firstname);
            }

            return bezeichnung;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Derives AppointmentType from the stored codes, and the first matching branch wins.
        /// PatientCode starting with "G" plus MasCode starting with "@" gives AdHocGroupContainer;
        /// "G" alone gives GroupContainer. With no provider and a manual end time, Duration 0 or
        /// null gives Select and a positive Duration gives Patient. ServiceUserKey equal to "@"
        /// plus the provider key gives Employee. A GroupCode is then resolved through its
        /// container, and everything else becomes Single.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The "G" and "@" tests compare the result of Left(1) ignoring case. The ad-hoc test
            // must come first, because every ad-hoc container also meets the plain GroupContainer
            // condition.
            if (string.IsNullOrEmpty(this.PatientCode) == false && this.PatientCode.Left(1).Equals("G", StringComparison.OrdinalIgnoreCase) &&
                string.IsNullOrEmpty(this.MasCode) == false && this.MasCode.Left(1).Equals("@", StringComparison.OrdinalIgnoreCase))
            {
                this.AppointmentType = AppointmentType.AdHocGroupContainer;
            }
            else if (string.IsNullOrEmpty(this.PatientCode) == false && this.PatientCode.Left(1).Equals("G", StringComparison.OrdinalIgnoreCase))
            {
                this.AppointmentType = AppointmentType.GroupContainer;
            }
            else if (string.IsNullOrEmpty(this.ProviderUserKey) && string.IsNullOrEmpty(this.ManualEndTime) == false && (this.Duration == 0 || this.Duration == null))
            {
                this.AppointmentType = AppointmentType.Select;
            }
            else if (string.IsNullOrEmpty(this.ProviderUserKey) && string.IsNullOrEmpty(this.ManualEndTime) == false && (this.Duration != null && this.Duration > 0))
            {
                this.AppointmentType = AppointmentType.Patient;
            }
            else if (string.IsNullOrEmpty(ProviderUserKey) == false && string.IsNullOrEmpty(ServiceUserKey) == false && ServiceUserKey.Equals(string.Format("@{0}", ProviderUserKey), StringComparison.OrdinalIgnoreCase))
            {
                this.AppointmentType = AppointmentType.Employee;
            }
            else if (string.IsNullOrEmpty(this.GroupCode) == false)
            {
                // The container is read in a nested unit of work, and loading it runs OnLoaded for
                // the container. That sets the container's AppointmentType, which the checks below
                // rely on, since the type is not stored.
                using (var nestedUnitOfWork = Session.BeginNestedUnitOfWork())
                {
                    var termin = new XPQuery<Appointment>(nestedUnitOfWork).Where(trm => trm.PatientCode == this.GroupCode).FirstOrDefault();

                    // If no container is found, or it is not a group container, AppointmentType is
                    // left unchanged instead of falling back to Single.
                    if (termin != null)
                    {
                        if (termin.AppointmentType == AppointmentType.GroupContainer)
                        {
                            this.AppointmentType = AppointmentType.Group;
                        }
                        else if (termin.AppointmentType == AppointmentType.AdHocGroupContainer)
                        {
                            this.AppointmentType = AppointmentType.AdHocGroup;
                        }
                    }
                }
            }
            else
            {
                this.AppointmentType = AppointmentType.Single;
            }
        }

        /// <summary>
        /// Revalidates each classification with Validate(true), but only when Duration itself
        /// currently passes validation.
        /// </summary>
        protected void OnDurationChanged(int? oldValue, int? newValue)
        {
            if (Classifications != null && this.IsPropertyValid(nameof(Duration)))
            {
                foreach (var classification in Classifications)
                {
                    classification.Validate(true);
                }
            }
        }

        #endregion
    }
}
