/*
 * Models a staff member as an XPO persistent object that shares its parent's table, with one
 * master record plus a Scheduler.Model.Provider copy in each location database, keyed by the same
 * UOID. Each location database is reached through its own UnitOfWork: either from
 * LocationUnitOfWorks, keyed by location identity, or from the data layer by id. LocationSerialize
 * pushes master fields into every valid location's copy, creating the copy and a staff roster when
 * absent, then calls LocationRemove to delete copies in locations that no longer apply. The query
 * methods read pace, roster use and appointments back from those location databases. The
 * _Individual part maps IPerson onto the stored name and sex fields and assigns a register number
 * when a Patient or Individual is defaulted.
 */
using DevExpress.Xpo;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Common.SYREVAN.Daten.Stammdaten.Enumerationen;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using sytevel.Core.bl.XPO.TZalravia.DB;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using System;
using System.Collections.Generic;
using PrefFields = sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Preferences;
using ExecutionContext = sytevel.Common.Data.Enumerations.ExecutionContext;
using IPlanEntryStations = DevExpress.Xpo.XPQuery<sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Provider>;
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.UM;
using System.Linq;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.PR;
using sytevel.Common.Extensions;
using sytevel.Common;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model;
using sytevel.Core.bl.XPO.TZalravia.CS;
using sytevel.Core.bl.XPO.TZalravia.CR;

namespace sytevel.Core.bl.XPO.TZalravia.DI
{
    /// <summary>
    /// Diese Klasse repräsentiert einen/eine Leistungserbringer/in.
    /// </summary>
    /// <remarks>
    /// Ein/e Leistungserbringer/in kann einer Tätigkeit
    /// nachgehen die durch die Sytevel
    /// automatisch ausgewertet wird. Als Leistungserbringer kann z.B. ein Arzt,
    /// ein OTA oder eine Arzthelferin benannt werden.
    /// </remarks>
    [DBObjectType(ClassID = "1113")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class Provider : Individual, IMitarbeiter
    {
        #region Datenbankfelder
        private String name1;
        private String name2;
        private String specialty;
        private String costCenterNo;
        /// <summary>
        /// Nullable: null means no commission start date is recorded.
        /// </summary>
        private DateTime? _provisionsbeginn;
        private CommissionProfile _provisionsprofil;
        #endregion

        #region IMitarbeiter Members
        /// <summary>
        /// Kurzbezeichnung is UserKey itself, so writing it through the interface changes the key
        /// that GetTermine and the location deletion rule match appointments on.
        /// </summary>
        string IMitarbeiter.Kurzbezeichnung
        {
            get
            {
                return UserKey;
            }
            set
            {
                UserKey = value;
            }
        }

        int? IMitarbeiter.GetStandardtakt(String standort)
        {
            return GetStandardtakt(standort);
        }

        /// <summary>
        /// The Appointment queries are passed through as ITermin queries by interface covariance;
        /// nothing is copied or run here.
        /// </summary>
        IEnumerable<IQueryable<ITermin>> IMitarbeiter.GetTermine(string standort)
        {
            return GetTermine(standort);
        }

        IEnumerable<IQueryable<ITermin>> IMitarbeiter.GetSonderzeichenTermine(string standort)
        {
            return GetSonderzeichenTermine(standort);
        }
        #endregion

        [DBSet("LOCATIONMAPPINGSET", 4)]
        protected string locationMappingSetDummy = string.Empty;

        public Provider(Session session) : base(session)
        {
        }

        #region [Database columns]

        [Persistent("Name1")]
        [Size(35)]
        public String Name1
        {
            get
            {
                return name1;
            }
            set
            {
                // The name passed to SetPropertyValue must match the property so XPO's change
                // tracking records the right member; Size(35) limits the column to 35 characters.
                base.SetPropertyValue("Name1", ref name1, value);
            }
        }

        [Persistent("Name2")]
        [Size(60)]
        public String Name2
        {
            get
            {
                return name2;
            }
            set
            {
                base.SetPropertyValue("Name2", ref name2, value);
            }
        }

        [Persistent("Specialty")]
        [Size(35)]
        public String Specialty
        {
            get
            {
                return specialty;
            }
            set
            {
                base.SetPropertyValue("Specialty", ref specialty, value);
            }
        }

        [Persistent("CostCenterNo")]
        [Size(10)]
        public String CostCenterNo
        {
            get
            {
                return costCenterNo;
            }
            set
            {
                base.SetPropertyValue("CostCenterNo", ref costCenterNo, value);
            }
        }

        /// <summary>
        /// The column type is date, so any time-of-day part is not kept in the database.
        /// </summary>
        [Persistent("CommissionDate")]
        [DbType("date")]
        public DateTime? Provisionsbeginn
        {
            get { return _provisionsbeginn; }
            set { base.SetPropertyValue(nameof(Provisionsbeginn), ref _provisionsbeginn, value); }
        }

        /// <summary>
        /// Reference to the commission profile; Association lets XPO link this end to the
        /// collection on the profile side.
        /// </summary>
        [Persistent("CommissionProfile")]
        [Association]
        public CommissionProfile Provisionsprofil
        {
            get { return _provisionsprofil; }
            set { base.SetPropertyValue(nameof(Provisionsprofil), ref _provisionsprofil, value); }
        }
        #endregion

        #region [Collections]

        /// <summary>
        /// Private association ends exist only so XPO can resolve the relations declared on
        /// BatchEntry and the other types; this class reads only Einzelfallnachweise, in its
        /// deletion rule.
        /// </summary>
        [Association]
        private XPCollection<BatchEntry> BatchEntries
        {
            get
            {
                return GetCollection<BatchEntry>("BatchEntries");
            }
        }

        /// <summary>
        /// Named associations must use the same name as the attribute on the other end, or XPO
        /// cannot pair them.
        /// </summary>
        [Association("CSSalary-Provider")]
        private XPCollection<Salary> _ProviderCollectionOfCSSalarys => GetCollection<Salary>(nameof(_ProviderCollectionOfCSSalarys));

        [Association("CRReceipt-User")]
        private XPCollection<Receipt> _UserCollectionOfCRReceipt => GetCollection<Receipt>(nameof(_UserCollectionOfCRReceipt));

        [Association("CRClosing-CashAssistant")]
        private XPCollection<Closing> _CashAssistantCollectionOfCRClosing => GetCollection<Closing>(nameof(_CashAssistantCollectionOfCRClosing));

        [Association("CRClosing-User")]
        private XPCollection<Closing> _UserCollectionOfCRClosing => GetCollection<Closing>(nameof(_UserCollectionOfCRClosing));

        [Association]
        private XPCollection<Einzelfallnachweis> Einzelfallnachweise
        {
            get
            {
                return GetCollection<Einzelfallnachweis>("Einzelfallnachweise");
            }
        }

        [Association]
        private XPCollection<Provisionsabrechnungsposition> _Provisionsabrechnungspositionen => GetCollection<Provisionsabrechnungsposition>(nameof(_Provisionsabrechnungspositionen));
        #endregion

        #region [Methods]
        /// <summary>
        /// Resolves the default appointment pace in three steps. It takes the location copy's
        /// QualifikationInfo.Standardtakt; if that is null or 0, it falls back to the first
        /// Preferences row; if the result is 0, it uses 20. Examples: qualification 0 and
        /// preferences 15 gives 15; qualification null and preferences 0 gives 20; qualification
        /// null and no preferences row gives null. The location must be present in
        /// LocationUnitOfWorks, because its Value is used without a check.
        /// </summary>
        public int? GetStandardtakt(String standortIdentity)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(standortIdentity, nameof(standortIdentity));
            // Empty input has already been rejected, so this accepts only a value in UOID form or
            // "XMIG" in any letter case.
            ExceptionFactory.ThrowIfArgument(!string.IsNullOrEmpty(standortIdentity) && !standortIdentity.Equals("XMIG", StringComparison.OrdinalIgnoreCase) && !standortIdentity.IsUOID(),
                nameof(standortIdentity), "Der Wert '{0}' für den Parameter '{1}' ist keine gültige Identität.", standortIdentity, nameof(standortIdentity));

            int? standardtakt = null;
            var locationUow = this.LocationUnitOfWorks.Where(uow => uow.Key == standortIdentity).FirstOrDefault();

            // The copy is found by UOID, and the null-conditional chain yields null when the
            // location has no copy or no qualification info.
            standardtakt = locationUow.Value.Query<Scheduler.Model.Provider>().Where(m => m.UOID == this.UOID).FirstOrDefault()?.QualifikationInfo?.Standardtakt;
            if (!standardtakt.HasValue || standardtakt == 0)
                standardtakt = locationUow.Value.Query<PrefFields>().FirstOrDefault()?.Standardtakt;

            if (standardtakt == 0)
                standardtakt = 20;

            return standardtakt;
        }

        /// <summary>
        /// True only when this location holds a copy with this UOID whose
        /// QualifikationInfo.UseDienstplan is true; no copy means false. It has the same validation
        /// and lookup precondition as GetStandardtakt.
        /// </summary>
        public bool HasDienstplan(String standortIdentity)
        {
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(standortIdentity, nameof(standortIdentity));
            ExceptionFactory.ThrowIfArgument(!string.IsNullOrEmpty(standortIdentity) && !standortIdentity.Equals("XMIG", StringComparison.OrdinalIgnoreCase) && !standortIdentity.IsUOID(),
                nameof(standortIdentity), "Der Wert '{0}' für den Parameter '{1}' ist keine gültige Identität.", standortIdentity, nameof(standortIdentity));

            var locationUow = LocationUnitOfWorks.Where(uow => uow.Key == standortIdentity).FirstOrDefault();

            return locationUow.Value.Query<Scheduler.Model.Provider>().Where(m => m.UOID == this.UOID && m.QualifikationInfo.UseDienstplan == true).Any();
        }

        /// <summary>
        /// Unlike GetStandardtakt, null or empty input is allowed here and selects every location,
        /// yielding one query per location. The queries are deferred and run against each
        /// location's UnitOfWork only when enumerated. Appointments are matched by ProviderUserKey,
        /// so rows stored under an earlier UserKey do not match.
        /// </summary>
        public IEnumerable<IQueryable<Appointment>> GetTermine(String standortIdentity)
        {
            ExceptionFactory.ThrowIfArgument(!string.IsNullOrEmpty(standortIdentity) && !standortIdentity.Equals("XMIG", StringComparison.OrdinalIgnoreCase) && !standortIdentity.IsUOID(),
                nameof(standortIdentity), "Der Wert '{0}' für den Parameter '{1}' ist keine gültige Identität.", standortIdentity, nameof(standortIdentity));

            IEnumerable<KeyValuePair<String, UnitOfWork>> uows = LocationUnitOfWorks.AsEnumerable();

            // Filters to the one matching location; an unknown identity gives an empty sequence,
            // not an error.
            if (!string.IsNullOrEmpty(standortIdentity))
                uows = uows.Where(uow => uow.Key == standortIdentity);

            return uows.Select(uow => uow.Value.Query<Appointment>()
                .Where(termin => termin.ProviderUserKey == this.UserKey));
        }

        /// <summary>
        /// Same location selection as GetTermine, but special-character appointments are matched on
        /// MitarbeiterUOID, so a UserKey change does not affect them.
        /// </summary>
        public IEnumerable<IQueryable<SonderzeichenTermin>> GetSonderzeichenTermine(String standortIdentity)
        {
            ExceptionFactory.ThrowIfArgument(!string.IsNullOrEmpty(standortIdentity) && !standortIdentity.Equals("XMIG", StringComparison.OrdinalIgnoreCase) && !standortIdentity.IsUOID(),
                nameof(standortIdentity), "Der Wert '{0}' für den Parameter '{1}' ist keine gültige Identität.", standortIdentity, nameof(standortIdentity));

            IEnumerable<KeyValuePair<String, UnitOfWork>> uows = LocationUnitOfWorks.AsEnumerable();

            if (!string.IsNullOrEmpty(standortIdentity))
                uows = uows.Where(uow => uow.Key == standortIdentity);

            return uows.Select(uow => uow.Value.Query<SonderzeichenTermin>()
            .Where(termin => termin.MitarbeiterUOID == this.UOID));
        }
        #endregion

        #region [ISupportCheckDeletionRules] Members

        /// <summary>
        /// Adds a rule that blocks deleting the master record while any Einzelfallnachweis refers
        /// to this staff member. The message lambda runs only when the rule applies.
        /// </summary>
        protected override void OnBuildDeletionRules()
        {
            base.OnBuildDeletionRules();

            this.AddDeletionRule(() =>
            {
                return this.Einzelfallnachweise.Any();
            }, () =>
            {
                return $"Der Mitarbeiter '{DisplayCaption}' kann nicht gelöscht werden, da für diesen Mitarbeiter Einzelfallnachweise erfasst wurden.";
            }, ExecutionContext.Default);
        }
        #endregion

        #region [ISupportStationSerialisation] Members

        /// <summary>
        /// Runs the base serialization first, then writes this record into every location returned
        /// for true. Each location gets its own UnitOfWork and transaction, so a failure rolls back
        /// and rethrows for that location only, and locations already committed stay written. The
        /// remaining locations are skipped after the rethrow, including the removal from invalid
        /// locations.
        /// </summary>
        protected override void LocationSerialize()
        {
            base.LocationSerialize();
            List<String> validStations = this.GetDataLayer().GetLocationIdentities(this, true);
            foreach (String stationIdentity in validStations)
            {
                using (var uow = this.GetDataLayer().GetLocationUnitOfWorkById(stationIdentity))
                {
                    try
                    {
                        uow.BeginTransaction();

                        var provider = (from mplaner in new IPlanEntryStations(uow)
                                        where mplaner.UOID == this.UOID
                                        select mplaner).FirstOrDefault();

                        // A first-time copy also gets a staff roster carrying the same UOID and
                        // UserKey; its Schema is built from UserKey.Left(3) followed by " 01".
                        if (provider == null)
                        {
                            provider = new Scheduler.Model.Provider(uow);
                            provider.UOID = this.UOID;
                            var s = new Scheduler.Model.ProviderStaffRoster(uow);
                            s.ProviderUOID = this.UOID;
                            s.ProviderUserKey = this.UserKey;
                            s.Schema = $"{this.UserKey.Left(3)} 01";
                        }

                        // These fields are overwritten on every serialization, so the location
                        // copy follows the master, including renames of UserKey.
                        provider.UserKey = this.UserKey;
                        provider.Lastname = this.Lastname;
                        provider.Firstname = this.Firstname;
                        provider.Street = this.Street;
                        provider.Telephone = this.Telephone;
                        provider.Zip = this.Zip;
                        provider.City = this.City;
                        provider.Country = this.Country;
                        provider.Speciality = this.Specialty;
                        // The cast keeps the underlying number, so the two salutation enums must
                        // keep matching values.
                        provider.AdressSalutation = (Scheduler.Model.Enumerations.AdressSalutation)this.AdressSalutation;
                        provider.IsInactive = this.IsInactive;
                        uow.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        uow.RollbackTransaction();
                        throw;
                    }
                }
            }
            // Locations returned for false are cleaned up by the override below.
            List<String> invalidStations = GetDataLayer().GetLocationIdentities(this, false);
            this.LocationRemove(invalidStations);
        }

        /// <summary>
        /// Blocks removal from one location while that location's database holds appointments with
        /// this UserKey.
        /// </summary>
        protected override void OnBuildLocationDeletionRules(string locationIdentiy)
        {
            base.OnBuildLocationDeletionRules(locationIdentiy);
            this.AddLocatioDeletionRule(locationIdentiy, () =>
            {
                return this.GetLocationUnitOfWork(locationIdentiy).Query<Appointment>().Where(t => t.ProviderUserKey == UserKey).Any();
            }, () =>
            {
                return $"Der Mitarbeiter '{this.GetCaption()}' kann nicht gelöscht werden, da bereits Termine für diesen Mitarbeiter verplant wurden.";
            }, ExecutionContext.Default);
        }

        /// <summary>
        /// Null means every location returned for true. The base removal runs first; then, per
        /// location, LocationQueryDelete is called and all copies with this UOID are deleted, so
        /// duplicates are removed as well. A transaction is started only if the UnitOfWork is not
        /// already in one, and a failure rolls back and rethrows.
        /// </summary>
        protected override void LocationRemove(List<string> locationIdentities)
        {
            if (locationIdentities == null)
                locationIdentities = this.GetDataLayer().GetLocationIdentities(this, true);
            base.LocationRemove(locationIdentities);

            foreach (var locationIdentity in locationIdentities)
            {
                using (var uow = this.GetDataLayer().GetLocationUnitOfWorkById(locationIdentity))
                {
                    this.LocationQueryDelete(locationIdentity);
                    try
                    {
                        if (!uow.InTransaction)
                            uow.BeginTransaction();

                        var providers = from prv in new XPQuery<Scheduler.Model.Provider>(uow)
                                        where prv.UOID == this.UOID
                                        select prv;
                        foreach (var provider in providers)
                        {
                            provider.Delete();
                        }
                        uow.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        uow.RollbackTransaction();
                        throw;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Resource key of the icon shown for this object type.
        /// </summary>
        protected override string GetImageSourceString()
        {
            return "Images.Default.group_3.group_3";
        }
    }

    [DBObjectType(ClassID = "111")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public abstract partial class _Individual : _UnknownIndividual, IPerson
    {
        #region [IPerson] Members

        string IPerson.Nachname
        {
            get
            {
                return this.Lastname;
            }
            set
            {
                this.Lastname = value;
            }
        }

        string IPerson.Vorname
        {
            get
            {
                return this.Firstname;
            }
            set
            {
                this.Firstname = value;
            }
        }

        /// <summary>
        /// The getter maps Sex values other than Female, Male and Divers to Keine_Angabe, and the
        /// setter maps Keine_Angabe and any other value to Sex.None, so the three named values
        /// survive a round trip.
        /// </summary>
        Geschlecht IPerson.Geschlecht
        {
            get
            {
                switch (this.Sex)
                {
                    case Enumerations.Sex.Female: return Geschlecht.Weiblich;
                    case Enumerations.Sex.Male: return Geschlecht.Maennlich;
                    case Enumerations.Sex.Divers: return Geschlecht.Divers;
                    default: return Geschlecht.Keine_Angabe;
                }
            }
            set
            {
                switch (value)
                {
                    case Geschlecht.Weiblich: this.Sex = Enumerations.Sex.Female; break;
                    case Geschlecht.Maennlich: this.Sex = Enumerations.Sex.Male; break;
                    case Geschlecht.Divers: this.Sex = Enumerations.Sex.Divers; break;
                    default: this.Sex = Enumerations.Sex.None; break;
                }
            }
        }
        #endregion

        public _Individual(Session session) : base(session)
        {
        }

        #region [Collections]
        /// <summary>
        /// Private association end for _User; it is not read in this class.
        /// </summary>
        [Association]
        private XPCollection<_User> _UMUser
        {
            get
            {
                return GetCollection<_User>("_UMUser");
            }
        }
        #endregion

        /// <summary>
        /// After the base defaults, only Patient or Individual instances get a UserKey. It comes
        /// from the first PatientPreferences row, read through a nested unit of work; with no row,
        /// UserKey keeps whatever the base set.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                if (this.IsInstanceOf(typeof(Patient)) || this.IsInstanceOf(typeof(Individual)))
                {
                    using (var nestedUOW = this.Session.BeginNestedUnitOfWork())
                    {
                        PatientPreferences patientPreferences = (from prefs in new XPQuery<PatientPreferences>(nestedUOW) select prefs).FirstOrDefault();
                        if (patientPreferences != null)
                            this.UserKey = patientPreferences.GetNextRegisterNo();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
