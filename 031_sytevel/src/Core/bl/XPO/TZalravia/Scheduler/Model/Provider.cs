/*
 * Maps a treatment provider row of table BEHAND, identified by a three-character UserKey and
 * linked to a DI.Provider record by UOID and to its QualifikationInfo by association. Mitarbeiter
 * and Arbeitszeiten are looked up lazily and cached per instance, and the patient-facing label and
 * the Mitarbeiter caption read through Mitarbeiter. OnPropertyChanged keeps Speciality and Info
 * mirrored. It also pushes a changed UserKey into eleven scheduler tables by SQL UPDATEs inside
 * one transaction. Deleting a provider first removes its staff rosters and appointment resources,
 * and Default seeds group, qualification and the matching QualifikationInfo.
 */
using DevExpress.Xpo;
using sytevel.Common.Core.Xpo.Converters;
using sytevel.Common.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Model.Enumerations;
using System;
using System.Linq;

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
    [Persistent("BEHAND")]
    public class Provider : SchedulerEntity
    {
        /// <summary>
        /// Konstruktor für Provider
        /// </summary>
        /// <param name="session"></param>
        public Provider(Session session)
            : base(session)
        {
        }

        #region Persistent Properties

        private string userKey;

        /// <summary>
        /// Three-character provider key; the scheduler tables rewritten in OnUserKeyChanged
        /// reference providers by this value.
        /// </summary>
        [Persistent("BEHANDLER")]
        [Size(3)]
        public string UserKey
        {
            get { return userKey; }
            set { SetPropertyValue("UserKey", ref userKey, value); }
        }

        private string qualification;

        /// <summary>
        /// Qualification code of at most 5 characters; Default sets "P ALL" and looks up its
        /// QualifikationInfo from it.
        /// </summary>
        [Persistent("TYP")]
        [Size(5)]
        public string Qualification
        {
            get { return qualification; }
            set { SetPropertyValue("Qualification", ref qualification, value); }
        }

        private string additionalQualifications;

        [Persistent("TYPMORE")]
        [Size(55)]
        public string AdditionalQualifications
        {
            get { return additionalQualifications; }
            set { SetPropertyValue("AdditionalQualifications", ref additionalQualifications, value); }
        }

        private string lastname;

        [Persistent("NAME")]
        [Size(17)]
        public string Lastname
        {
            get { return lastname; }
            set { SetPropertyValue("Lastname", ref lastname, value); }
        }

        private string firstname;

        [Persistent("VORNAME")]
        [Size(17)]
        public string Firstname
        {
            get { return firstname; }
            set { SetPropertyValue("Firstname", ref firstname, value); }
        }

        private string street;

        [Persistent("STRASSE")]
        [Size(35)]
        public string Street
        {
            get { return street; }
            set { SetPropertyValue("Street", ref street, value); }
        }

        private string country;

        [Persistent("NATION")]
        [Size(30)]
        public string Country
        {
            get { return country; }
            set { SetPropertyValue("Country", ref country, value); }
        }

        private string zip;

        [Persistent("PLZ")]
        [Size(7)]
        public string Zip
        {
            get { return zip; }
            set { SetPropertyValue("Zip", ref zip, value); }
        }

        private string city;

        [Persistent("ORT")]
        [Size(23)]
        public string City
        {
            get { return city; }
            set { SetPropertyValue("City", ref city, value); }
        }

        private string telephone;

        [Persistent("TELEFON")]
        [Size(35)]
        public string Telephone
        {
            get { return telephone; }
            set { SetPropertyValue("Telephone", ref telephone, value); }
        }

        private bool? isInactive;

        /// <summary>
        /// Nullable flag stored in column ARCHIV; Default sets it to false for new providers.
        /// </summary>
        [Persistent("ARCHIV")]
        public bool? IsInactive
        {
            get { return isInactive; }
            set { SetPropertyValue("IsInactive", ref isInactive, value); }
        }

        private string speciality;

        [Persistent("ZUSATZ")]
        [Size(35)]
        public string Speciality
        {
            get { return speciality; }
            set { SetPropertyValue("Speciality", ref speciality, value); }
        }

        private string info;

        [Persistent("INFO")]
        [Size(30)]
        public string Info
        {
            get { return info; }
            set { SetPropertyValue("Info", ref info, value); }
        }

        private string uoid;

        /// <summary>
        /// Twelve-character id used to find the DI.Provider in Mitarbeiter and, in OnDeleting, the
        /// staff rosters to delete.
        /// </summary>
        [Persistent("UOID")]
        [Size(12)]
        public string UOID
        {
            get { return uoid; }
            set { SetPropertyValue("UOID", ref uoid, value); }
        }

        private string providerGroup;

        /// <summary>
        /// Group code of up to 29 characters; Default puts new providers in group "A".
        /// </summary>
        [Persistent("BEH_GRP")]
        [Size(29)]
        public string ProviderGroup
        {
            get { return providerGroup; }
            set { SetPropertyValue("ProviderGroup", ref providerGroup, value); }
        }

        private AdressSalutation adressSalutation;

        /// <summary>
        /// The enum is persisted as a string of at most 7 characters through
        /// EnumStringValueConverter.
        /// </summary>
        [ValueConverter(typeof(EnumStringValueConverter<AdressSalutation>))]
        [Persistent("ANREDE_ADR")]
        [Size(7)]
        public AdressSalutation AdressSalutation
        {
            get { return adressSalutation; }
            set { SetPropertyValue("AdressSalutation", ref adressSalutation, value); }
        }

        #endregion Persistent Properties

        #region NonPersistent properties

        [NonPersistent]
        public string MitarbeiterDisplayCaption
        {
            // Null when Mitarbeiter finds no DI.Provider with this UOID.
            get { return this.Mitarbeiter?.DisplayCaption; }
        }

        [NonPersistent]
        public string BezeichnungFuerPatient
        {
            get 
            {
                // Requires Mitarbeiter to resolve to a record. With any salutation other than
                // None, the label is the salutation's caption followed by Lastname; with None it
                // is Firstname followed by Lastname.
                if(this.Mitarbeiter.AdressSalutation != sytevel.Core.bl.XPO.TZalravia.DI.Enumerations.AdressSalutation.None)
                    return $"{this.Mitarbeiter.AdressSalutation.GetEnumCaption()} {this.Mitarbeiter.Lastname}";
                else
                    return $"{this.Mitarbeiter.Firstname} {this.Mitarbeiter.Lastname}";
            }
        }

        private sytevel.Core.bl.XPO.TZalravia.DI.Provider mitarbeiter;

        [NonPersistent]
        public sytevel.Core.bl.XPO.TZalravia.DI.Provider Mitarbeiter
        {
            get
            {
                // Looked up once by UOID through TZalraviaUnitOfWork and cached for the lifetime of
                // this instance. If no match exists, it stays null and the query runs again on the
                // next access.
                if (this.mitarbeiter == null)
                {
                    this.mitarbeiter = new XPQuery<sytevel.Core.bl.XPO.TZalravia.DI.Provider>(TZalraviaUnitOfWork).Where(mitarbeiter => mitarbeiter.UOID == this.UOID).FirstOrDefault();
                }
                return this.mitarbeiter;
            }
        }

        /// <summary>
        /// Cache for Arbeitszeiten, filled on the first lookup that finds a roster.
        /// </summary>
        private ProviderStaffRoster arbeitszeiten;

        [NonPersistent]
        public ProviderStaffRoster Arbeitszeiten
        {
            get
            {
                if (this.arbeitszeiten == null)
                {
                    // Looked up in this object's own Session by matching ProviderUserKey to
                    // UserKey, first match only, and cached. No code here clears the cache, so it
                    // keeps the roster found for the key at first access, and a missing roster is
                    // queried again on each access.
                    arbeitszeiten = new XPQuery<ProviderStaffRoster>(this.Session).Where(zeiten => zeiten.ProviderUserKey == this.UserKey).FirstOrDefault();
                }
                return this.arbeitszeiten;
            }
        }

        #endregion NonPersistent properties

        #region Associations

        private QualifikationInfo qualifikationInfo;

        /// <summary>
        /// Persisted as foreign key column QualifikationID; Default fills it with the
        /// QualifikationInfo whose Qualfifikation equals Qualification.
        /// </summary>
        [ExplicitLoading]
        [Association]
        [Persistent("QualifikationID")]
        public QualifikationInfo QualifikationInfo
        {
            get { return qualifikationInfo; }
            set { SetPropertyValue("QualifikationInfo", ref qualifikationInfo, value); }
        }

        #endregion Associations

        #region Override

        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            // The base handler runs first, then the follow-up for the changed property.
            base.OnPropertyChanged(propertyName, oldValue, newValue);
            if (propertyName == "UserKey")
            {
                // Passes the previous key so the cascade can find the rows still carrying it.
                this.OnUserKeyChanged(oldValue);
            }
            else if (propertyName == "Speciality")
            {
                // Setting one of the pair sets the other, which raises a change for it and sets
                // the first back to the same value. SetPropertyValue sees no change there, so the
                // loop ends after one round, even though Info holds 30 characters and Speciality
                // 35.
                this.Info = this.Speciality;
            }
            else if (propertyName == "Info")
            {
                this.Speciality = this.Info;
            }
        }

        protected override void Default()
        {
            base.Default();
            IsInactive = false;
            AdressSalutation = AdressSalutation.None;
            // New providers start in group "A", active, with no salutation.
            ProviderGroup = "A";
            Qualification = "P ALL";        // Default-Wert
            // Looks up the QualifikationInfo for the default "P ALL" qualification in this
            // Session; it stays null when no row matches.
            QualifikationInfo = new XPQuery<QualifikationInfo>(Session).Where(q => q.Qualfifikation != null && q.Qualfifikation == Qualification).FirstOrDefault();
        }

        #endregion Override

        #region Überschreibung XPO-Methoden

        protected override void OnDeleting()
        {
            try
            {
                // Dependent rows are deleted in a nested unit of work inside a transaction. If any
                // delete fails, the transaction is rolled back and the exception rethrown, so
                // base.OnDeleting is not reached.
                using (var unitOfWork = this.Session.BeginNestedUnitOfWork())
                {
                    try
                    {
                        unitOfWork.BeginTransaction();
                        //(1) Rotelemente im aktuellen Arbeitszeitprofil-Koppelobjekt des Behandlers löschen
                        var arbeitszeiten = new XPQuery<ProviderStaffRoster>(unitOfWork).Where(prvroster => prvroster.ProviderUOID == this.UOID);
                        // Rosters are matched by ProviderUOID here, whereas Arbeitszeiten looks
                        // them up by ProviderUserKey.
                        foreach (var arbeitszeit in arbeitszeiten)
                        {
                            arbeitszeit.Delete();
                        }
                        //(2) Ressourcen des Behandlers löschen
                        var ressourcen = new XPQuery<AppointmentResource>(unitOfWork).Where(trmres => trmres.Resource == this.UserKey);
                        // Appointment resources are matched by the three-character UserKey.
                        foreach (var res in ressourcen)
                        {
                            res.Delete();
                        }
                        unitOfWork.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        unitOfWork.RollbackTransaction();
                        throw;
                    }
                }
                // Runs only after the dependent deletes have committed.
                base.OnDeleting();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void OnUserKeyChanged(object oldValue)
        {
            try
            {
                // The cascade runs only when the old key was a non-empty string that differs from
                // the new one ignoring case. A change from "abc" to "ABC" rewrites nothing, and
                // setting the first key on a new provider does not cascade either.
                if (oldValue != null && oldValue.GetType() == typeof(string))
                {
                    string oldUserKey = (string)oldValue;
                    if (!string.IsNullOrEmpty(oldUserKey) && !oldUserKey.Equals(this.UserKey, StringComparison.OrdinalIgnoreCase))
                    {
                        // All eleven UPDATEs share one transaction in a nested unit of work: any
                        // failure rolls all of them back and rethrows to the caller of
                        // OnPropertyChanged.
                        using (var unitOfWork = this.Session.BeginNestedUnitOfWork())
                        {
                            try
                            {
                                unitOfWork.BeginTransaction();
                                //(1) Appointments.Originator
                                string statement = string.Format(@"UPDATE ""TERMINE"" SET ""HERKUNFT"" = :NEW_KEY WHERE ""HERKUNFT"" = :OLD_KEY;");
                                // Parameters are bound by name: :NEW_KEY to the new key cut with
                                // Left(3), and :OLD_KEY to the previous key as it was.
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(2) Appointments.Resources
                                statement = string.Format(@"UPDATE ""TERMINE"" SET ""RESOURCES"" = REPLACE(""RESOURCES"",:OLD_KEY, :NEW_KEY) WHERE LOCATE(:OLD_KEY, ""RESOURCES"") > 0;");
                                // REPLACE swaps every occurrence of the old key inside the
                                // RESOURCES text, in rows where LOCATE finds it. With old key MUE
                                // and new key MEY, a RESOURCES value MUE,SCH becomes MEY,SCH.
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(3) Planned.Originator
                                statement = string.Format(@"UPDATE ""PLANUNG"" SET ""HERKUNFT"" = :NEW_KEY WHERE ""HERKUNFT"" = :OLD_KEY;");
                                // This and the remaining statements each set one key column to the
                                // new key where it equals the old key exactly.
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(4) RPSTAPEL.Originator
                                statement = string.Format(@"UPDATE ""RPSTAPEL"" SET ""HERKUNFT"" = :NEW_KEY WHERE ""HERKUNFT"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(5) RESTERM.Resource
                                statement = string.Format(@"UPDATE ""RESTERM"" SET ""RESSOURCE"" = :NEW_KEY WHERE ""RESSOURCE"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(6) TRMRES.Resource
                                statement = string.Format(@"UPDATE ""TRMRES"" SET ""RESOURCE"" = :NEW_KEY WHERE ""RESOURCE"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(7) BEHJAHR.Behandler
                                statement = string.Format(@"UPDATE ""BEHJAHR"" SET ""BEHANDLER"" = :NEW_KEY WHERE ""BEHANDLER"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(8) BEHZEIT.Behandler
                                statement = string.Format(@"UPDATE ""BEHZEIT"" SET ""BEHANDLER"" = :NEW_KEY WHERE ""BEHANDLER"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(9) BEHINFO.Behandler
                                statement = string.Format(@"UPDATE ""BEHINFO"" SET ""BEHANDLER"" = :NEW_KEY WHERE ""BEHANDLER"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(10) TAKTSCH.Behandler
                                statement = string.Format(@"UPDATE ""TAKTSCH"" SET ""BEHANDLER"" = :NEW_KEY WHERE ""BEHANDLER"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });
                                //(11) TRMHIST.Herkunft
                                statement = string.Format(@"UPDATE ""TRMHIST"" SET ""HERKUNFT"" = :NEW_KEY WHERE ""HERKUNFT"" = :OLD_KEY;");
                                unitOfWork.ExecuteNonQuery(statement, new string[] { "NEW_KEY", "OLD_KEY" }, new object[] { this.UserKey.Left(3), oldUserKey });

                                // Commits only once all eleven statements have succeeded.
                                unitOfWork.CommitTransaction();
                            }
                            catch (Exception)
                            {
                                unitOfWork.RollbackTransaction();
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override string GetCaption()
        {
            // Joins Firstname and Lastname with a space and trims, so a provider with only
            // Lastname set gets Lastname without a leading space.
            return $"{this.Firstname} {this.Lastname}".Trim();
        }

        #endregion Überschreibung XPO-Methoden   
    }
}
