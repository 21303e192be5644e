/*
 * Answers read-only questions about the KTR302 payer table, keyed by institution number (IK), and
 * can create that table's indexes. The only state is the data source and server type fixed in the
 * constructor. Each method opens its own data layer through KTR302ConnectionHelper and its own
 * UnitOfWork and disposes both before returning, so calls need no particular order and share no
 * session. Most lookups query KtrEntry (table KTR302) first and fall back to KtrReadOnlyEntry
 * (table KTR302_KBV) only when nothing matched, reading either result through the common base type
 * _KtrEntry. Nothing is written or committed.
 */
using DevExpress.Xpo;
using NLog;
using System;
using System.Linq;
using sytevel.Core.bl.XPO.KTR302.COM;
using sytevel.Core.bl.XPO.KTR302.Database;
using sytevel.Core.bl.XPO.KTR302.Model;
using sytevel.Core.bl.XPO.KTR302.Model.Enumerations;
using sytevel.Service.Core.Xpo.Ads.Enumerations;
using resx = sytevel.Service.Edifact.Properties.Resources;

namespace sytevel.Core.bl.XPO.KTR302
{
    /// <summary>
    /// Controller für KTR302
    /// </summary>
    public class Ktr302Controller : IKtr302Controller
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="datasource"></param>
        public Ktr302Controller(string datasource)
            : this(datasource, AdsServerType.REMOTE)
        { }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="datasource"></param>
        /// <param name="serverType"></param>
        public Ktr302Controller(string datasource, AdsServerType serverType)
        {
            // Both values are kept only so that each method can open a fresh data layer with them;
            // the one-argument constructor fixes ServerType to REMOTE.
            DataSource = datasource;
            ServerType = serverType;
        }

        #region properties
        /// <summary>
        /// Datasource, z. B. Connectionstring
        /// </summary>
        public string DataSource { get; private set; }

        /// <summary>
        /// AdsServerType
        /// </summary>
        public AdsServerType ServerType { get; private set; }


        #endregion

        /// <summary>
        /// Gibt die Adressdaten des Lieferanten anhand des IKs aus der KTR302 wieder
        /// </summary>
        /// <param name="institutionNo"></param>
        /// <returns></returns>
        public string GetDeliveryAddressBlock(string institutionNo, bool throwOnError = true)
        {
            // Lines are appended in the order Name1 to Name4, Strasse, then PLZ with Ort. Each
            // non-empty name or street line ends in Environment.NewLine and the postcode line does
            // not. Example: Name1 "Kasse A", Strasse "Hauptstr. 1", PLZ "12345" and Ort "Stadt"
            // give "Kasse A", "Hauptstr. 1" and "12345 Stadt" on three lines.
            string deliveryAddressBlock = string.Empty;
            try
            {
                using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
                {
                    using (var uow = new UnitOfWork(ktrConnection))
                    {
                        // Matches on IK alone and takes the first row returned; if several rows
                        // share the IK, no ordering here decides which one is used.
                        _KtrEntry ktrEntry = (from ktrentry in new XPQuery<KtrEntry>(uow)
                                        where ktrentry.IK == institutionNo
                                        select ktrentry).FirstOrDefault();

                        if (ktrEntry == null)
                        {
                            // Fallback to the KTR302_KBV table, tried only when KTR302 has no row
                            // for this IK.
                            ktrEntry = (from ktrentry in new XPQuery<KtrReadOnlyEntry>(uow)
                                        where ktrentry.IK == institutionNo
                                        select ktrentry).FirstOrDefault();
                        }

                        // The lines after this dereference ktrEntry, so they depend on this call
                        // stopping execution when neither table held the IK.
                        ExceptionFactory.ThrowIf(ktrEntry == null,
                            "Das IK '{0}' ist nicht in der Kostenträgertabelle enthalten.", institutionNo);


                        if (!string.IsNullOrEmpty(ktrEntry.Name1))
                            deliveryAddressBlock += ktrEntry.Name1 + Environment.NewLine;

                        if (!string.IsNullOrEmpty(ktrEntry.Name2))
                            deliveryAddressBlock += ktrEntry.Name2 + Environment.NewLine;

                        if (!string.IsNullOrEmpty(ktrEntry.Name3))
                            deliveryAddressBlock += ktrEntry.Name3 + Environment.NewLine;

                        if (!string.IsNullOrEmpty(ktrEntry.Name4))
                            deliveryAddressBlock += ktrEntry.Name4 + Environment.NewLine;

                        if (!string.IsNullOrEmpty(ktrEntry.Strasse))
                            deliveryAddressBlock += ktrEntry.Strasse + Environment.NewLine;

                        // Formatting before testing still yields a line when only one part is
                        // present: PLZ null and Ort "Stadt" give " Stadt", trimmed to "Stadt".
                        // When both are empty the trimmed text is empty, nothing is appended, and
                        // the block ends with the previous line's newline.
                        if (!string.IsNullOrEmpty(string.Format("{0} {1}", ktrEntry.PLZ, ktrEntry.Ort).Trim()))
                            deliveryAddressBlock += string.Format("{0} {1}", ktrEntry.PLZ, ktrEntry.Ort).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // With throwOnError false, any failure, including an unknown IK or a connection
                // error, becomes the return value. The exception message replaces whatever had
                // been built, so callers cannot tell it apart from an address by type.
                if (throwOnError)
                {
                    throw;
                }
                deliveryAddressBlock = ex.Message;
            }
            return deliveryAddressBlock;
        }

        /// <summary>
        /// Prüft die Institutionsnummern auf Beziehung im KTR302
        /// </summary>
        /// <param name="institutionNo">Einrichtungskennzeichen</param>
        /// <param name="paymasterInstitutionNo">Institutionskennzeichen des Kostenträgers</param>
        /// <returns>true, wenn Institutionsnummern verknüpft sind</returns>
        public bool CheckInstitutionNo(string institutionNo, string paymasterInstitutionNo)
        {
            // A link counts only when a single row carries both numbers, IK equal to institutionNo
            // and IK_KTR equal to paymasterInstitutionNo. The second table is queried only when
            // the first has no such row.
            bool retVal = false;

            using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
            {
                using (var uow = new UnitOfWork(ktrConnection))
                {
                    var count = (from ktrentry in new XPQuery<KtrEntry>(uow)
                                 where ktrentry.IK == institutionNo
                                    && ktrentry.IK_KTR == paymasterInstitutionNo
                                 select ktrentry).Count();

                    if (count > 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        count = (from ktrentry in new XPQuery<KtrReadOnlyEntry>(uow)
                                 where ktrentry.IK == institutionNo
                                   && ktrentry.IK_KTR == paymasterInstitutionNo
                                 select ktrentry).Count();

                        if (count > 0)
                            retVal = true;
                    }
                }
            }

            // False means neither table links the two numbers; connection or query failures are
            // not caught here and propagate to the caller.
            return retVal;
        }

        public IDeliveryInstitution GetDeliveryInstitution(string institutionNo)
        {
            // Returns null rather than throwing when no row in either table has this IK with
            // Medium "4"; otherwise the first match's names, street, postcode and city are copied
            // into a new DeliveryInstitution.
            IDeliveryInstitution deliveryInstitution = null;

            using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
            {
                using (var uow = new UnitOfWork(ktrConnection))
                {
                    // Rows with the right IK but any Medium other than "4" are treated as absent
                    // in both tables.
                    _KtrEntry ktrEntry = (from ktrentry in new XPQuery<KtrEntry>(uow)
                                    where ktrentry.IK == institutionNo &&
                                    ktrentry.Medium == "4"
                                    select ktrentry).Take(1).FirstOrDefault();
                    if (ktrEntry == null)
                    {
                        ktrEntry = (from ktrentry in new XPQuery<KtrReadOnlyEntry>(uow)
                                    where ktrentry.IK == institutionNo &&
                                    ktrentry.Medium == "4"
                                    select ktrentry).Take(1).FirstOrDefault();
                    }

                    if (ktrEntry != null)
                    {
                        deliveryInstitution = new DeliveryInstitution()
                        {
                            InstitutionNo = ktrEntry.IK,
                            Name_1 = ktrEntry.Name1,
                            Name_2 = ktrEntry.Name2,
                            Name_3 = ktrEntry.Name3,
                            Name_4 = ktrEntry.Name4,
                            Street = ktrEntry.Strasse,
                            ZIP = ktrEntry.PLZ,
                            City = ktrEntry.Ort
                        };
                    }
                }
            }

            return deliveryInstitution;

        }

        public string GetDeliveryInstitutionNo(string institutionNo, Bundesland bundesland, Abrechnungscode abrechnungscode, KV_Bezirk kvbezirk)
        {
            // A row must match all five conditions at once (Bundesland, Abrechnungscode,
            // KV_Bezirk, IK and Medium "4"); a row that differs in any one of them is not used.
            string retVal = string.Empty;

            using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
            {
                using (var uow = new UnitOfWork(ktrConnection))
                {
                    _KtrEntry ktrEntry = (from ktrentry in new XPQuery<KtrEntry>(uow)
                                    where ktrentry.Bundesland == bundesland &&
                                        ktrentry.Abrechnungscode == abrechnungscode &&
                                        ktrentry.KV_Bezirk == kvbezirk &&
                                        ktrentry.IK == institutionNo &&
                                        ktrentry.Medium == "4"
                                    select ktrentry).FirstOrDefault();

                    if (ktrEntry == null)
                    {
                        ktrEntry = (from ktrentry in new XPQuery<KtrReadOnlyEntry>(uow)
                                    where ktrentry.Bundesland == bundesland &&
                                        ktrentry.Abrechnungscode == abrechnungscode &&
                                        ktrentry.KV_Bezirk == kvbezirk &&
                                        ktrentry.IK == institutionNo &&
                                        ktrentry.Medium == "4"
                                    select ktrentry).FirstOrDefault();
                    }

                    // A match returns that row's IK_Papier, which can differ from institutionNo;
                    // an unmatched combination does not fail but falls through to the fixed value
                    // below.
                    if (ktrEntry != null)
                    {
                        //Einrichtungskennung
                        retVal = ktrEntry.IK_Papier;
                    }
                    else
                    {
                        //Entspricht nicht der EDIFACT-Steuerungstabelle, es wird die globale Empfängerkennung gewählt!!!
                        retVal = "999999999";
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Gibt die Institutionsnummer des KTRs und den Kurznamen zu einer Einrichtung in der KTR302
        /// </summary>
        /// <param name="institutionNo">zu prüfende Einrichtungsnummer</param>
        /// <param name="paymasterInstitutionNo">gefundene IK / VKNR</param>
        /// <param name="insuranceName">gefundene Kurzbezeichung</param>
        /// <returns></returns>
        public bool GetInsuranceByInstitutionNo(string institutionNo, out string paymasterInstitutionNo, out string insuranceName)
        {
            // Returns true whenever it returns normally: an IK missing from both tables raises an
            // argument error naming institutionNo instead of yielding false.
            bool retVal = false;

            paymasterInstitutionNo = string.Empty;
            insuranceName = string.Empty;

            using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
            {
                using (var uow = new UnitOfWork(ktrConnection))
                {
                    // Both tables are searched only among rows flagged IsVKRP, so a row with the
                    // right IK but without that flag counts as missing.
                    _KtrEntry ktr = (from ktrentry in new XPQuery<KtrEntry>(uow)
                               where
                                   ktrentry.IK == institutionNo
                                   && ktrentry.IsVKRP
                               select ktrentry).FirstOrDefault();

                    if (ktr == null)
                    {
                        ktr = (from ktr2 in new XPQuery<KtrReadOnlyEntry>(uow)
                               where
                                   ktr2.IK == institutionNo
                                   && ktr2.IsVKRP
                               select ktr2).FirstOrDefault();

                        ExceptionFactory.ThrowIfArgument(ktr == null,
                        "institutionNo", "Das IK '{0}' ist nicht in der Kostenträgertabelle enthalten.", institutionNo);
                    }

                    // IK_KTR is handed back as the payer number and Kurzbezeichnung as the
                    // insurer's short name.
                    paymasterInstitutionNo = ktr.IK_KTR;
                    insuranceName = ktr.Kurzbezeichnung;

                    retVal = true;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Prüft ob die Kombination Bundesland - Abrechnungscode - KV_Bezirk, eine Entsprechung in der KTR302 hat
        /// </summary>
        /// <param name="bundesland"></param>
        /// <param name="abrechnungscode"></param>
        /// <param name="kvbezirk"></param>
        /// <returns></returns>
        public bool VerifyKTR302(Bundesland bundesland, Abrechnungscode abrechnungscode, KV_Bezirk kvbezirk)
        {
            // Unlike the other lookups, this one queries only KTR302 and not KTR302_KBV, and it
            // ignores IK entirely: the result is true as soon as any row has this Bundesland,
            // Abrechnungscode and KV_Bezirk combination.
            bool retval = false;
            try
            {
                using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
                {
                    using (var uow = new UnitOfWork(ktrConnection))
                    {
                        var count = (from ktrentry in new XPQuery<KtrEntry>(uow)
                                     where ktrentry.Bundesland == bundesland &&
                                         ktrentry.Abrechnungscode == abrechnungscode &&
                                         ktrentry.KV_Bezirk == kvbezirk
                                     select ktrentry).Count();

                        if (count > 0)
                            retval = true;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return retval;
        }

        /// <summary>
        /// Returns E-Mail address of recipient
        /// </summary>
        /// <param name="institutionNo">Institutionmnumber</param>
        /// <returns></returns>
        public string GetRecipientEMail(string institutionNo)
        {
            // Returns the EMail column of the first matching row, which may itself be empty; an IK
            // found in neither table throws.
            string retval = string.Empty;

            try
            {
                logger.Debug("try to get recipient E-Mail for InstitutionNo: '{0}'", institutionNo);

                using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
                {
                    using (var uow = new UnitOfWork(ktrConnection))
                    {
                        // The KTR302 lookup matches on IK alone, while the KTR302_KBV fallback
                        // below also requires IsVKRP, so an unflagged row in the second table is
                        // not found.
                        _KtrEntry ktrEntry = (from ktrentry in new XPQuery<KtrEntry>(uow)
                                        where ktrentry.IK == institutionNo
                                        select ktrentry).Take(1).FirstOrDefault();

                        if (ktrEntry == null)
                        {
                            ktrEntry = (from ktr in new XPQuery<KtrReadOnlyEntry>(uow)
                                        where ktr.IK == institutionNo && ktr.IsVKRP
                                        select ktr).FirstOrDefault();

                        }

                        ExceptionFactory.ThrowIf(ktrEntry == null,
                                "Das IK '{0}' ist nicht in der Kostenträgertabelle enthalten.", institutionNo);

                        retval = ktrEntry.EMail;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return retval;
        }

        /// <summary>
        /// Erzeugt die Indizes der KTR-Tabelle
        /// </summary>
        public void RunIndexScript()
        {
            // The SQL text is taken from the Edifact resources and sent unchanged through the unit
            // of work; it is not inspected here, and any server error propagates to the caller.
            string script = resx.KTR302IndexScript;
            using (var ktrConnection = KTR302ConnectionHelper.GetKTR302DataLayer(DataSource, ServerType))
            {
                using (UnitOfWork uow = new UnitOfWork(ktrConnection))
                {
                    uow.ExecuteNonQuery(script);
                }
            }
        }

        /// <summary>
        /// logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
