/*
 * Maps a scheduler patient record in table PATIENT to an XPO object, mostly one property per
 * column, with changes tracked through SetPropertyValue. Two public alias properties also write
 * derived columns: PlanningFilter sets PlanningFlag too, and KeyCard splits its text into Room and
 * Station, whose setters are protected. The 30-character Blocking column packs six five-character
 * slots. OnLoaded unpacks it into the unsaved BlockingTime1 to BlockingTime6, and
 * OnPropertyChanged calls UpdateBlocking to repack all six whenever one slot changes. Default sets
 * Sex to None and takes PatientCode from the site's Preferences, and it requires the session's
 * data layer to be exactly LocationDataLayer. The invoice case and its company are looked up by
 * UOID on first read and cached in fields, and the _Betrieb_* properties format that company as
 * text.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Extensions;
using Company = sytevel.Core.bl.XPO.TZalravia.DI.Company;
using InvoiceCase = sytevel.Core.bl.XPO.TZalravia.IC._InvoiceCase;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    /// <summary>
    ///     Repräsentiert einen Patienten
    /// </summary>
    [Persistent("PATIENT")]
    public class SchedulingCase : SchedulerEntity
    {
        /// <summary>
        /// Twelve-character patient code; Default fills it from GetNextPatientCode on the site's
        /// Preferences row.
        /// </summary>
        private string patientCode;
        private string userKey;
        private string room;
        private string lastname;
        private string firstname;
        private Sex sex;
        private DateTime? birthday;
        private string street;
        private string country;
        private string zip;
        private string city;
        private string telephone;
        private string telefax;
        private DateTime? firstAppointment;
        private DateTime? lastAppointment;
        /// <summary>
        /// Backs PlanningFlag (column BETRIEB); within this class it changes only through the
        /// PlanningFilter setter.
        /// </summary>
        private string planningFlag;
        private string planningType;
        private string station;
        private string successorCode;
        private string predecessorCode;
        /// <summary>
        /// Backs the FLAG column, read and written through the private PersistentPlanningFilter and
        /// exposed publicly as PlanningFilter.
        /// </summary>
        private string planningFilter;
        private string uoid;
        private string patientUOID;
        private string invoiceCaseUserKey;
        /// <summary>
        /// Raw key card text exactly as it was set; SetKeyCard derives Room and Station from it.
        /// </summary>
        private string keyCard;
        /// <summary>
        /// Packed text of the six blocking slots, five characters each, which fills the
        /// 30-character SPERRRES column exactly.
        /// </summary>
        private string blocking;
        /// <summary>
        /// Unsaved slot values: OnLoaded fills them from blocking, and a change to any one of them
        /// repacks blocking.
        /// </summary>
        private string blockingTime1;
        private string blockingTime2;
        private string blockingTime3;
        private string blockingTime4;
        private string blockingTime5;
        private string blockingTime6;
        /// <summary>
        /// Caches for the lookups in Abrechnungsfall and Betrieb; they start null and are filled on
        /// first read.
        /// </summary>
        private InvoiceCase abrechnungsfall;
        private Company betrieb;


        /// <summary>
        /// XPO creates and loads instances through this session constructor.
        /// </summary>
        public SchedulingCase(Session session) : base(session)
        {
        }


        /// <summary>
        ///     Eindeutiger Patientencode.
        /// </summary>
        [Persistent("PAT_CODE")]
        [Size(12)]
        public string PatientCode { get { return patientCode; } set { SetPropertyValue("PatientCode", ref patientCode, value); } }


        /// <summary>
        ///     Eindeutiger Schlüssel, so wie die Patienten im MPS benutzerseitig verwaltet werden können.
        /// </summary>
        [Persistent("GAST_NR")]
        [Size(10)]
        public string UserKey { get { return userKey; } set { SetPropertyValue("UserKey", ref userKey, value); } }


        /// <summary>
        ///     Zimmer auf der Station, bzw. Feld aus dem Fachbereich, wenn in der Prefemrence aktiviert.
        /// </summary>
        [Persistent("ZIMMER")]
        [Size(8)]
        public string Room { get { return room; } protected set { SetPropertyValue("Room", ref room, value); } }


        /// <summary>
        ///     Nachname / Name
        /// </summary>
        [Persistent("NAME")]
        [Size(35)]
        public string Lastname { get { return lastname; } set { SetPropertyValue("Lastname", ref lastname, value); } }


        /// <summary>
        ///     Vorname
        /// </summary>
        [Persistent("VORNAME")]
        [Size(35)]
        public string Firstname { get { return firstname; } set { SetPropertyValue("Firstname", ref firstname, value); } }


        /// <summary>
        ///     Geschlecht
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<Sex>))]
        [Persistent("GESCHLECHT")]
        [Size(1)]
        public Sex Sex { get { return sex; } set { SetPropertyValue("Sex", ref sex, value); } }


        /// <summary>
        ///     Geburtsdatum.
        /// </summary>
        [Persistent("GEBURT")]
        [DbType("date")]
        public DateTime? Birthday { get { return birthday; } set { SetPropertyValue("Birthday", ref birthday, value); } }


        /// <summary>
        ///     Straße
        /// </summary>
        [Persistent("STRASSE")]
        [Size(35)]
        public string Street { get { return street; } set { SetPropertyValue("Street", ref street, value); } }


        /// <summary>
        ///     Länder Code
        /// </summary>
        [Persistent("NATION")]
        [Size(3)]
        public string Country { get { return country; } set { SetPropertyValue("Country", ref country, value); } }


        /// <summary>
        ///     Postleitzahl
        /// </summary>
        [Persistent("PLZ")]
        [Size(7)]
        public string Zip { get { return zip; } set { SetPropertyValue("Zip", ref zip, value); } }


        /// <summary>
        ///     Ort
        /// </summary>
        [Persistent("ORT")]
        [Size(29)]
        public string City { get { return city; } set { SetPropertyValue("City", ref city, value); } }


        /// <summary>
        ///     Telefon
        /// </summary>
        [Persistent("TELEFON")]
        [Size(35)]
        public string Telephone { get { return telephone; } set { SetPropertyValue("Telephone", ref telephone, value); } }


        /// <summary>
        ///     Telefax
        /// </summary>
        [Persistent("TELEFAX")]
        [Size(35)]
        public string Telefax { get { return telefax; } set { SetPropertyValue("Telefax", ref telefax, value); } }


        /// <summary>
        ///     erster Besuch im Plansatz
        /// </summary>
        [Persistent("AN_TAG")]
        [DbType("date")]
        public DateTime? FirstAppointment { get { return firstAppointment; } set { SetPropertyValue("FirstAppointment", ref firstAppointment, value); } }


        /// <summary>
        ///     letzter Besuch im Plansatz
        /// </summary>
        [Persistent("AB_TAG")]
        [DbType("date")]
        public DateTime? LastAppointment { get { return lastAppointment; } set { SetPropertyValue("LastAppointment", ref lastAppointment, value); } }


        /// <summary>
        ///     Kennzeichen des Bereichs, auf den sich der Patient begrenzt. Im Patientenpool liegen alle Patienten betriebsunabhängig, sie werden in unterschiedlichen Gruppen
        ///     verwaltet, die sich z.B. am Standort der behandelnden Praxen orientieren.
        /// </summary>
        [Persistent("BETRIEB")]
        [Size(3)]
        public string PlanningFlag { get { return planningFlag; } protected set { SetPropertyValue("PlanningFlag", ref planningFlag, value); } }


        /// <summary>
        ///     Art der Planung in der ICS Verordnung
        /// </summary>
        [Persistent("PATTYP")]
        [Size(10)]
        public string PlanningType { get { return planningType; } set { SetPropertyValue("PlanningType", ref planningType, value); } }


        /// <summary>
        ///     Kennzeichnung im OP
        /// </summary>
        [Persistent("STATION")]
        [Size(8)]
        public string Station { get { return station; } protected set { SetPropertyValue("Station", ref station, value); } }


        /// <summary>
        ///     Verweis auf nachfolgende Plandaten
        /// </summary>
        [Persistent("SUCC_CODE")]
        [Size(12)]
        public string SuccessorCode { get { return successorCode; } set { SetPropertyValue("SuccessorCode", ref successorCode, value); } }


        /// <summary>
        ///     Verweis auf vorherige Planungsdaten
        /// </summary>
        [Persistent("PRED_CODE")]
        [Size(8)]
        public string PredecessorCode { get { return predecessorCode; } set { SetPropertyValue("PredecessorCode", ref predecessorCode, value); } }


        /// <summary>
        ///     Flag für interne Verwendung
        /// </summary>
        [Persistent("FLAG")]
        [Size(2)]
        private string PersistentPlanningFilter { get { return planningFilter; } set { SetPropertyValue("PersistentPlanningFilter", ref planningFilter, value); } }


        /// <summary>
        ///     Flag für interne Verwendung
        /// </summary>
        [PersistentAlias("PersistentPlanningFilter")]
        public string PlanningFilter
        {
            get
            {
                // Reads the FLAG column through the private mapped property; PersistentAlias lets
                // XPO translate criteria on PlanningFilter to that column.
                return PersistentPlanningFilter;
            }

            set
            {
                // PlanningFlag (BETRIEB) is written first, so after a set both columns carry the
                // same value.
                PlanningFlag = value;
                PersistentPlanningFilter = value;
                // The SetPropertyValue calls above report only PlanningFlag and
                // PersistentPlanningFilter, so the alias name is raised separately for anything
                // bound to PlanningFilter.
                OnChanged("PlanningFilter");
            }
        }


        /// <summary>
        ///     Code des Abrechnungsfalls beim MPS
        /// </summary>
        [Persistent("UOID")]
        [Size(12)]
        public string UOID { get { return uoid; } set { SetPropertyValue("UOID", ref uoid, value); } }


        /// <summary>
        ///     Code des Patienten beim MPS
        /// </summary>
        [Persistent("PATUOID")]
        [Size(12)]
        public string PatientUOID { get { return patientUOID; } set { SetPropertyValue("PatientUOID", ref patientUOID, value); } }


        /// <summary>
        ///     Schlüssel des Abrechnungsfalls so wie ihn der Anwender vergibt.
        /// </summary>
        [Persistent("RP_NR")]
        [Size(10)]
        public string InvoiceCaseUserKey { get { return invoiceCaseUserKey; } set { SetPropertyValue("InvoiceCaseUserKey", ref invoiceCaseUserKey, value); } }


        /// <summary>
        ///     Schlüssel des Abrechnungsfall.
        /// </summary>
        [Persistent("FACH_NR")]
        [Size(10)]
        private string PersistentKeyCard { get { return keyCard; } set { SetPropertyValue("PersistentKeyCard", ref keyCard, value); } }


        /// <summary>
        ///     Schlüssel des Abrechnungsfall.
        /// </summary>
        [PersistentAlias("PersistentKeyCard")]
        public string KeyCard
        {
            get
            {
                // Returns the stored text as it was set, not a value rebuilt from Room and
                // Station.
                return PersistentKeyCard;
            }

            set
            {
                // SetKeyCard derives Room and Station and stores the raw value; the change is then
                // reported under the alias name, as in PlanningFilter.
                SetKeyCard(value);
                OnChanged("KeyCard");
            }
        }


        /// <summary>
        ///     Sperrzeiten des Patienten.
        /// </summary>
        [Persistent("SPERRRES")]
        [Size(30)]
        private string Blocking { get { return blocking; } set { SetPropertyValue("Blocking", ref blocking, value); } }


        /// <summary>
        ///     Sperrzeit 1.
        /// </summary>
        [NonPersistent]
        public string BlockingTime1 { get { return blockingTime1; } set { SetPropertyValue("BlockingTime1", ref blockingTime1, value); } }


        /// <summary>
        ///     Sperrzeit 2.
        /// </summary>
        [NonPersistent]
        public string BlockingTime2 { get { return blockingTime2; } set { SetPropertyValue("BlockingTime2", ref blockingTime2, value); } }


        /// <summary>
        ///     Sperrzeit 3.
        /// </summary>
        [NonPersistent]
        public string BlockingTime3 { get { return blockingTime3; } set { SetPropertyValue("BlockingTime3", ref blockingTime3, value); } }


        /// <summary>
        ///     Sperrzeit 4.
        /// </summary>
        [NonPersistent]
        public string BlockingTime4 { get { return blockingTime4; } set { SetPropertyValue("BlockingTime4", ref blockingTime4, value); } }


        /// <summary>
        ///     Sperrzeit 5.
        /// </summary>
        [NonPersistent]
        public string BlockingTime5 { get { return blockingTime5; } set { SetPropertyValue("BlockingTime5", ref blockingTime5, value); } }


        /// <summary>
        ///     Sperrzeit 6.
        /// </summary>
        [NonPersistent]
        public string BlockingTime6 { get { return blockingTime6; } set { SetPropertyValue("BlockingTime6", ref blockingTime6, value); } }


        /// <summary>
        ///     Verknüpfte Termine.
        /// </summary>
        [Association]
        public XPCollection<Appointment> Termine { get { return GetCollection<Appointment>("Termine"); } }


        /// <summary>
        ///     Verknüpften Abrechnungsfall.
        /// </summary>
        [NonPersistent]
        public InvoiceCase Abrechnungsfall
        {
            get
            {
                // A null field means either not yet looked up or no match found, so with no
                // matching invoice case every read queries again.
                if (abrechnungsfall == null)
                {
                    // The invoice case is matched on UOID through TZalraviaUnitOfWork rather than
                    // Session; with several matches FirstOrDefault takes whichever row the query
                    // returns first.
                    abrechnungsfall = new XPQuery<InvoiceCase>(TZalraviaUnitOfWork).Where(c => c.UOID == UOID).FirstOrDefault();
                }

                // The cached object stays in place when UOID changes later, because nothing in
                // this class clears the field.
                return abrechnungsfall;
            }
        }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public Company Betrieb
        {
            get
            {
                // Once a company is found it is cached, so the query chain below runs at most
                // once; the _Betrieb_* display properties all read through here.
                if (betrieb == null)
                {
                    // Reading Abrechnungsfall here may itself run the invoice case query on first
                    // access.
                    if (Abrechnungsfall?.Company != null)
                    {
                        // The company is read again by its UOID through TZalraviaUnitOfWork
                        // instead of using the invoice case's Company reference directly.
                        betrieb = new XPQuery<Company>(TZalraviaUnitOfWork).Where(c => c.UOID == Abrechnungsfall.Company.UOID).FirstOrDefault();
                    }
                    else
                    {
                        // With no invoice case, or no company on it, the company flagged
                        // IsDefaultCompany is used.
                        betrieb = new XPQuery<Company>(TZalraviaUnitOfWork).Where(c => c.IsDefaultCompany == true).FirstOrDefault();
                    }

                    // This fallback follows both branches. If the invoice case names a company
                    // whose UOID finds no row, the default company is skipped and the first
                    // company returned is taken. Example: company UOID 'A' with no matching row
                    // yields the first company, not the default one.
                    if (betrieb == null)
                    {
                        // With no Company row at all betrieb stays null. The _Betrieb_* properties
                        // then yield empty text, and _Betrieb_PostleitzahlUndOrt yields a single
                        // space.
                        betrieb = new XPQuery<Company>(TZalraviaUnitOfWork).FirstOrDefault();
                    }
                }

                return betrieb;
            }
        }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_Name1 { get { return $"{Betrieb?.Name1}"; } }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_Name2 { get { return $"{Betrieb?.Name2}"; } }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_Strasse { get { return $"{Betrieb?.Street}"; } }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_PostleitzahlUndOrt { get { return $"{Betrieb?.Zip} {Betrieb?.City}"; } }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_Telefon { get { return $"{Betrieb?.Telephone}"; } }


        /// <summary>
        ///     Verknüpften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_Email { get { return $"{Betrieb?.Email}"; } }


        /// <summary>
        ///     Veknpüften Betrieb des Abrechnungsfalls.
        /// </summary>
        [NonPersistent]
        public string _Betrieb_Telefax { get { return $"{Betrieb?.Telefax}"; } }


        /// <summary>
        /// Sets Sex to None and draws PatientCode from the site's Preferences; any exception,
        /// including the two raised here, reaches the caller unchanged.
        /// </summary>
        protected override void Default()
        {
            try
            {
                base.Default();

                Sex = Sex.None;

                // Preferences is read in a nested unit of work of this object's session, which the
                // using block disposes at its end.
                using (NestedUnitOfWork uow = this.Session.BeginNestedUnitOfWork())
                {
                    // Takes the first Preferences row; only whether one exists is checked, not how
                    // many there are.
                    Preferences preferences = new XPQuery<Preferences>(uow).FirstOrDefault();

                    // The comparison is on the exact type, so a class derived from
                    // LocationDataLayer is rejected as well.
                    if (this.Session.DataLayer.GetType() != typeof(LocationDataLayer))
                    {
                        throw new InvalidOperationException($"Der Datenbanklayer vom Typ '{this.Session.DataLayer.GetType()} 'ist ungültig.");
                    }

                    // The as-cast cannot give null here because the exact type was checked above;
                    // the layer is used only for its Identity in the next message.
                    LocationDataLayer dataLayer = this.Session.DataLayer as LocationDataLayer;

                    if (preferences == null)
                    {
                        throw new InvalidOperationException($"Die Grundeinstellungen für den Standort '{dataLayer.Identity}' wurden nicht gefunden.");
                    }

                    if (preferences != null)
                    {
                        // PatientCode is left unset whenever one of the exceptions above is raised
                        // before this line.
                        PatientCode = preferences.GetNextPatientCode();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Repacks Blocking after the base handling whenever one of the six slot properties reports
        /// a change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue);

            if (propertyName == nameof(BlockingTime1) ||
                propertyName == nameof(BlockingTime2) ||
                propertyName == nameof(BlockingTime3) ||
                propertyName == nameof(BlockingTime4) ||
                propertyName == nameof(BlockingTime5) ||
                propertyName == nameof(BlockingTime6))
            {
                // UpdateBlocking sets Blocking, whose own change is not one of the six names, so
                // this call does not recurse.
                UpdateBlocking();
            }
        }


        protected override void OnLoaded()
        {
            try
            {
                // Slot n takes the five characters at offset 5×(n−1) only when the text reaches
                // the end of that slot, and a shorter tail is dropped. Example: '08:0012:0015' (12
                // characters) gives slot 1 '08:00', slot 2 '12:00' and an empty slot 3, so '15' is
                // lost.
                string blockingValue = Blocking;

                if (!string.IsNullOrEmpty(blockingValue) && blockingValue.Length >= 5)
                {
                    BlockingTime1 = blockingValue.Substring(0, 5);
                }
                else
                {
                    // A null or empty Blocking gives empty strings in all six slots, never null.
                    BlockingTime1 = string.Empty;
                }

                if (!string.IsNullOrEmpty(blockingValue) && blockingValue.Length >= 10)
                {
                    BlockingTime2 = blockingValue.Substring(5, 5);
                }
                else
                {
                    BlockingTime2 = string.Empty;
                }

                if (!string.IsNullOrEmpty(blockingValue) && blockingValue.Length >= 15)
                {
                    BlockingTime3 = blockingValue.Substring(10, 5);
                }
                else
                {
                    BlockingTime3 = string.Empty;
                }

                if (!string.IsNullOrEmpty(blockingValue) && blockingValue.Length >= 20)
                {
                    BlockingTime4 = blockingValue.Substring(15, 5);
                }
                else
                {
                    BlockingTime4 = string.Empty;
                }

                if (!string.IsNullOrEmpty(blockingValue) && blockingValue.Length >= 25)
                {
                    BlockingTime5 = blockingValue.Substring(20, 5);
                }
                else
                {
                    BlockingTime5 = string.Empty;
                }

                if (!string.IsNullOrEmpty(blockingValue) && blockingValue.Length >= 30)
                {
                    BlockingTime6 = blockingValue.Substring(25, 5);
                }
                else
                {
                    BlockingTime6 = string.Empty;
                }

                base.OnLoaded();
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Rebuilds Blocking from the six slot properties; a null slot counts as empty.
        /// </summary>
        private void UpdateBlocking()
        {
            try
            {
                // Each slot up to the last non-empty one is padded to 5 characters; trailing empty
                // slots are dropped. For example, slots "08:00", "" and "14" pack to
                // "08:00     14   ", so on reload "14   " sits in slot 3. Values longer than 5
                // characters are not cut and shift every later slot.
                string[] slots = { BlockingTime1, BlockingTime2, BlockingTime3, BlockingTime4, BlockingTime5, BlockingTime6 };
                // used is the 1-based position of the last non-empty slot. FindLastIndex returns
                // -1 when every slot is empty, so used is 0 and Blocking becomes an empty string,
                // not null.
                int used = Array.FindLastIndex(slots, slot => !string.IsNullOrEmpty(slot)) + 1;
                string blockingValue = string.Concat(slots.Take(used).Select(slot => (slot ?? string.Empty).PadRight(5)));
                // Assigning through the setter records the change to SPERRRES; OnLoaded reads the
                // text back into the slots.
                Blocking = blockingValue;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Splits the key card text into Room and Station, then stores the text itself. Every call
        /// overwrites both derived values, with empty strings where nothing is found.
        /// </summary>
        private void SetKeyCard(string keyCardValue)
        {
            try
            {
                // These defaults apply to null or empty input, so such a value clears both Room
                // and Station.
                string room = string.Empty;
                string station = string.Empty;

                if (!string.IsNullOrEmpty(keyCardValue) && !string.IsNullOrEmpty(keyCardValue))
                {
                    // IndexOf > 0 requires at least one character before '(', so a value like
                    // '(ST3)' takes the else branch, the same as text without a parenthesis.
                    if (keyCardValue.IndexOf('(') > 0)
                    {
                        // Room and station are taken from the parts before and after '('.
                        room = keyCardValue.SubstringBefore("(", StringComparison.Ordinal);
                        station = keyCardValue.SubstringAfter("(", StringComparison.Ordinal);

                        // ')' ends the station only when it is not the station's first character;
                        // without one the station keeps the whole remainder.
                        if (station.IndexOf(')') > 0)
                        {
                            station = station.SubstringBefore(")", StringComparison.Ordinal);
                        }
                    }
                    else
                    {
                        // Room gets Left(8) of the text, matching the 8-character ZIMMER column,
                        // and the station stays empty.
                        room = keyCardValue.Left(8);
                    }
                }

                // Station and Room have protected setters, so KeyCard is the public way to change
                // them.
                Station = station;
                Room = room;
                // The raw value is stored last and unchanged, so KeyCard returns exactly what was
                // set even when Room holds only part of it.
                PersistentKeyCard = keyCardValue;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
