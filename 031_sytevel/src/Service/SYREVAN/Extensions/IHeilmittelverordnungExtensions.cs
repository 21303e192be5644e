/*
 * Builds GraphQL input objects from an IHeilmittelverordnung and passes them to HMR2020Client for
 * three remote checks: the prescription itself, its treatment dates, and long-term remedy need.
 * ToVerordnungInputType is the one conversion all three checks use. It copies the header fields
 * and maps positions, evidence records, the special-case value and leading symptoms to the GraphQL
 * types. The prescription check also sends earlier related prescriptions, which GetVerordnungsfall
 * loads from the database and links by six-month gaps. The two checks that read the database open
 * their own XPUnitOfWork on the prescription's data layer and keep it open until the remote call
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using NLog;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;

using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Common.Extensions;

using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

using sytevel.Service.Core;
using sytevel.Service.SYREVAN.Abstractions;

using sytevel.HMR2020.GraphQL.Client;
using sytevel.HMR2020.GraphQL.Client.Abstractions;
using static sytevel.HMR2020.GraphQL.Client.GraphTypes;

namespace sytevel.Service.SYREVAN.Extensions
{
    /// <summary>
    /// Stateless extension methods on IHeilmittelverordnung; the only static member they share is
    /// the logger.
    /// </summary>
    public static class IHeilmittelverordnungExtensions
    {
        /// <summary>
        /// Shared by all methods here: every conversion step is traced through it, and
        /// GetVerordnungsfall logs any failure through it before rethrowing.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Converts the prescription and sends it to HMR2020Client together with its earlier
        /// related cases; the service's answer comes back as IPruefergebnis.
        /// </summary>
        public static async System.Threading.Tasks.Task<IPruefergebnis> PruefeVerordnungByHMR2020ClientAsync(this IHeilmittelverordnung heilmittelverordnung)
        {
            _logger.Trace("CheckHMR2020: use GraphQL Service");

            // The await sits inside the using block, so the unit of work stays open until the
            // client call returns; entities loaded here, including those read by
            // GetVerordnungsfall, stay attached while the request is built.
            using (var unitOfWork = new XPUnitOfWork(heilmittelverordnung.GetDataLayer()))
            {
                var pruefesheilmittelverordnung = heilmittelverordnung;

                // When the identity is a persisted key, the stored InsurancePrescription2020
                // replaces the passed object, so the check is built from saved data; otherwise the
                // caller's object is converted as it is.
                if (pruefesheilmittelverordnung.Identity.IsUOID())
                {
                    pruefesheilmittelverordnung = unitOfWork.GetEntityByKey<InsurancePrescription2020>(pruefesheilmittelverordnung.Identity);
                }

                var input = ToVerordnungInputType(pruefesheilmittelverordnung);

                // The related cases are looked up from the caller's instance, not the reloaded
                // one, and GetVerordnungsfall returns a fully built list before the client call
                // starts; the request also carries the account info of the same data layer.
                return await HMR2020Client.PruefeVerordnungAsync(heilmittelverordnung.GetDataLayer().AccountInfo, input, GetVerordnungsfall(heilmittelverordnung, unitOfWork));
            }
        }

        /// <summary>
        /// Returns earlier prescriptions of the same rule case as input types, newest first; an
        /// empty list means none matched.
        /// </summary>
        public static IEnumerable<HeilmittelVerordnungInputType> GetVerordnungsfall(this IHeilmittelverordnung heilmittelverordnung, XPUnitOfWork unitOfWork)
        {
            var result = new List<HeilmittelVerordnungInputType>();
            try
            {
                var diagnosegruppe = heilmittelverordnung.Diagnosegruppe;

                // Only dental prescriptions are shortened: a group ending in a, b, c or d (any
                // case) is cut to its first three characters. For example, 'XY1b' becomes 'XY1',
                // so the prefix match below also finds 'XY1a' and 'XY1c'.
                if (heilmittelverordnung.Verordnungsbesonderheit == CareSpecifics.DentalPrescription)
                {
                    if (diagnosegruppe.EndsWith("a", StringComparison.OrdinalIgnoreCase) ||
                        diagnosegruppe.EndsWith("b", StringComparison.OrdinalIgnoreCase) ||
                        diagnosegruppe.EndsWith("c", StringComparison.OrdinalIgnoreCase) ||
                        diagnosegruppe.EndsWith("d", StringComparison.OrdinalIgnoreCase))
                    {
                        diagnosegruppe = diagnosegruppe.Substring(0, 3);
                    }
                }

                // Start of the six-month window; the loop below moves it backwards each time it
                // accepts a case.
                DateTime? vergleichsdatum = heilmittelverordnung.Datum;

                // The patient is loaded in the same unit of work so the query below can compare
                // candidates against it.
                var patient = unitOfWork.GetEntityByKey<Patient>(heilmittelverordnung.PatientId);

                // A candidate must have the same patient, Regelfallnummer, birth date and doctor
                // number. It must be created on or before the prescription date or have no
                // creation date, and its diagnosis group must start with the possibly shortened
                // group above.
                var ics = unitOfWork.Query<InsurancePrescription2020>()
                                      .Where(ic => ic.Patient == patient &&
                                                   (ic.CreationDate <= vergleichsdatum || ic.CreationDate == null) &&
                                                   !String.IsNullOrEmpty(ic.Diagnosegruppe) && (ic.Diagnosegruppe.Substring(0, diagnosegruppe.Length) == diagnosegruppe) &&
                                                   ic.Regelfallnummer == (int?)heilmittelverordnung.Regelfallnummer &&
                                                   ic.DateOfBirth == heilmittelverordnung.Geburtsdatum &&
                                                   ic.MedicalDoctorNo == heilmittelverordnung.Arztnnummer)
                                      .ToList();

                var zugehoerigeICs = new List<InsurancePrescription2020>();

                // When this prescription has ICD codes, a candidate is kept if any of its codes
                // has the same Left(3) value as any of this prescription's codes; when it has no
                // codes, every candidate is kept.
                if (heilmittelverordnung.GetICDCodes().Any())
                {
                    zugehoerigeICs = ics.Where(ic => ic.GetICDCodes().Any(icd => heilmittelverordnung.GetICDCodes().Select(icdValue => icdValue.Left(3)).Contains(icd.Left(3)))).ToList();
                }
                else
                {
                    zugehoerigeICs = ics.ToList();
                }

                // Newest first, so the window in the loop can walk backwards from the prescription
                // date.
                zugehoerigeICs = zugehoerigeICs.OrderByDescending((ic) => ic.CreationDate).ToList();

                foreach (var ic in zugehoerigeICs)
                {
                    var tmpVergleichsdatum = ic.CreationDate;

                    _logger.Trace("Fall: {0}, Vergleichsdatum: {1}, Vergleichsdatum 12 Wochen {2}, Ausstellungsdatum: {3} prüfen ...", ic.DisplayCaption, vergleichsdatum, vergleichsdatum?.AddDays(-6), ic.CreationDate);
                    // A case is accepted when it was created no more than six months before the
                    // current window start, and its date then becomes the new start, so cases
                    // chain. Example: with the prescription on day D, a case four months before D
                    // is added; a case seven months before D is then also added, because it is
                    // only three months before the previous case. A null creation date fails this
                    // lifted comparison and is skipped, and so does every case when the
                    // prescription has no date.
                    if (tmpVergleichsdatum >= vergleichsdatum?.AddMonths(-6))
                    {
                        result.Add(ToVerordnungInputType(ic));
                        vergleichsdatum = tmpVergleichsdatum;
                        _logger.Trace("Fall: {0}, Ausstellungsdatum: {1} zum Regelfall hinzugefügt.", ic.DisplayCaption, ic.CreationDate);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and rethrows with the original stack trace, so the caller still
                // receives the exception.
                _logger.Error(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Shared conversion for all three checks; builds and returns a new input object on every
        /// call.
        /// </summary>
        public static HeilmittelVerordnungInputType ToVerordnungInputType(this IHeilmittelverordnung heilmittelverordnung)
        {
            _logger.Trace("convert '{0}' to InputType: ...", heilmittelverordnung);

            // Missing dates become DateTime.MinValue rather than null, the id comes from
            // ToPseudoGuid of the identity, and the three lists start empty and are filled below.
            HeilmittelVerordnungInputType heilmittelVerordnungInputType = new HeilmittelVerordnungInputType
            {
                datum = heilmittelverordnung.Datum ?? DateTime.MinValue,
                geburtsdatum = heilmittelverordnung.Geburtsdatum ?? DateTime.MinValue,
                genehmigungsart = (Genehmigungsart)heilmittelverordnung.Genehmigungsart,
                genehmigungsdatum = heilmittelverordnung.Genehmigungsdatum,
                genehmigungsnummer = heilmittelverordnung.Genehmigungsnummer,
                iCD10 = heilmittelverordnung.GetICDCodes().ToList(),
                id = heilmittelverordnung.Identity.ToPseudoGuid().ToString(),
                belegnummer = heilmittelverordnung.Belegnummer,
                fallnummer = heilmittelverordnung.Fallnummer,
                diagnosegruppe = heilmittelverordnung.Diagnosegruppe,
                arztnummer = heilmittelverordnung.Arztnnummer,
                frequenz = heilmittelverordnung.Therapiefrequenz,
                verordnungsart = heilmittelverordnung.Verordnungsart.ConvertToGraphQLEnum<Verordnungsart>(),
                nachweise = new List<EinzelfallnachweisInputType>(),
                positionen = new List<VerordnungspositionInputType>(),
                leitsymptomatiken = new List<Leitsymptomatik>()
            };

            _logger.Trace("convert '{0}' to InputType: Id: '{1}', Datum: '{2}', Geburtsdatum: '{3}', Genehmigungsart: '{4}', ICD10: '{5}', Diagnosegruppe: '{6}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, heilmittelVerordnungInputType.datum, heilmittelVerordnungInputType.geburtsdatum,
                          heilmittelVerordnungInputType.genehmigungsart, heilmittelVerordnungInputType.iCD10, heilmittelVerordnungInputType.diagnosegruppe);

            heilmittelVerordnungInputType.heilmittelbereich = heilmittelverordnung.HeilmittelBereich.ConvertToGraphQLEnum<Heilmittelbereich>();

            _logger.Trace("convert '{0}' to InputType: Id: '{1}', Heilmittelbereich: '{2}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, heilmittelVerordnungInputType.heilmittelbereich);

            _logger.Trace("convert '{0}' to InputType: Id: '{1}', Items: '{2}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, heilmittelverordnung.GetHeilmittelverordnungPositionen().Count());

            var positionen = heilmittelverordnung.GetHeilmittelverordnungPositionen().ToList();

            _logger.Trace("convert '{0}' to InputType: Id: '{1}', Heilmittel: '{2}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, positionen.Count);

            // Each position adds one evidence entry per Einzelnachweis and, unless it is a special
            // position, one entry to the position list.
            foreach (var position in positionen)
            {
                _logger.Trace("convert '{0}' to InputType: Id: '{1}', Leistung: '{2}'",
                              heilmittelverordnung, heilmittelVerordnungInputType.id, position.Heilmittel);

                // Every position except a special one must name a remedy; the first one without a
                // remedy stops the whole conversion with InvalidOperationException, so no partial
                // input reaches the service.
                if ((position.Heilmittelart != Service.SYREVAN.Enumerations.Heilmittelart.Sonderposition) && position.Heilmittel == null)
                {
                    throw new InvalidOperationException($"Für die Leistung '{position.Kennung}' wurde kein Heilmittel zugeordnert.");
                }

                // Evidence entries take the factor and remedy short name from their position; for
                // special positions the remedy stays null.
                if (position.Einzelnachweise != null)
                {
                    foreach (var nachweise in position.Einzelnachweise)
                    {
                        EinzelfallnachweisInputType einzelfallnachweisInputType = new EinzelfallnachweisInputType
                        {
                            termin = nachweise.Datum
                        };

                        if (position.Heilmittelart != Service.SYREVAN.Enumerations.Heilmittelart.Sonderposition)
                        {
                            einzelfallnachweisInputType.heilmittel = new HeilmittelInputType
                            {
                                kurzbezeichnung = position.Heilmittel
                            };
                        }

                        // Faktor is cast to int because the GraphQL field is an int.
                        einzelfallnachweisInputType.faktor = (int)position.Faktor;
                        einzelfallnachweisInputType.begruendung = nachweise.Begruendung;
                        heilmittelVerordnungInputType.nachweise.Add(einzelfallnachweisInputType);

                        _logger.Trace("convert '{0}' to InputType: Id: '{1}', Nachweis: '{2} - {3}' Faktor: '{4}', Begründung: '{5}'",
                                      heilmittelverordnung, heilmittelVerordnungInputType.id,
                                      einzelfallnachweisInputType.termin, einzelfallnachweisInputType.heilmittel?.kurzbezeichnung, einzelfallnachweisInputType.faktor,
                                      einzelfallnachweisInputType.begruendung);
                    }
                }

                // Special positions become treatment records only and never appear in the position
                // list. Any kind other than Vorrangig is sent as ERGAENZEND.
                if (position.Heilmittelart != Service.SYREVAN.Enumerations.Heilmittelart.Sonderposition)
                {
                    Heilmittelart heilmittelart = position.Heilmittelart == Service.SYREVAN.Enumerations.Heilmittelart.Vorrangig ?
                                                                            Heilmittelart.VORRANGIG :
                                                                            Heilmittelart.ERGAENZEND;

                    _logger.Trace("convert '{0}' to InputType: Id: '{1}', Heilmittelart: '{2}'",
                                  heilmittelverordnung, heilmittelVerordnungInputType.id, heilmittelart);

                    VerordnungspositionInputType verordnungspositionInputType = new VerordnungspositionInputType
                    {
                        heilmittel = new HeilmittelInputType
                        {
                            kurzbezeichnung = position.Heilmittel
                        },
                        heilmittelart = heilmittelart,
                        frequenz = position.Frequenz,
                        menge = position.Menge
                    };
                    heilmittelVerordnungInputType.positionen.Add(verordnungspositionInputType);

                    _logger.Trace("convert '{0}' to InputType: Id: '{1}', Position: '{2} - {3} - {4} - {5}'",
                                  heilmittelverordnung, heilmittelVerordnungInputType.id,
                                  verordnungspositionInputType.heilmittel.kurzbezeichnung, verordnungspositionInputType.heilmittelart, verordnungspositionInputType.menge, verordnungspositionInputType.frequenz);
                }
            }

            heilmittelVerordnungInputType.isDringlicherBehandlungsbedarf = heilmittelverordnung.IsDringlicherBehandlungsbedarf;
            _logger.Trace("convert '{0}' to InputType: Id: '{1}', IsDringlicherBehandlungsbedarf: '{2}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, heilmittelVerordnungInputType.isDringlicherBehandlungsbedarf);

            // DischargeManagement maps to ENTLASSMANAGEMENT and DentalPrescription maps to
            // ZAHNARZT; every other value is sent as KEINE.
            if (heilmittelverordnung.Verordnungsbesonderheit == CareSpecifics.DischargeManagement)
            {
                heilmittelVerordnungInputType.verordnungsbesonderheit = Verordnungsbesonderheit.ENTLASSMANAGEMENT;
            }
            else if (heilmittelverordnung.Verordnungsbesonderheit == CareSpecifics.DentalPrescription)
            {
                heilmittelVerordnungInputType.verordnungsbesonderheit = Verordnungsbesonderheit.ZAHNARZT;
            }
            else
            {
                heilmittelVerordnungInputType.verordnungsbesonderheit = Verordnungsbesonderheit.KEINE;
            }

            _logger.Trace("convert '{0}' to InputType: Id: '{1}', Verordnungsbesonderheit: '{2}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, heilmittelVerordnungInputType.verordnungsbesonderheit);

            // Only a, b, c and x are carried over, always in the order A, B, C, X and each at most
            // once, whatever their order or repetition in the source list; any other value is
            // dropped.
            var leitsysmptomatiken = heilmittelverordnung.GetLeitsymptomatiken().ToList();

            if (leitsysmptomatiken.Contains(Model.Data.Abstractions.HMR.Enumerations.Leitsymptomatik.a))
            {
                heilmittelVerordnungInputType.leitsymptomatiken.Add(Leitsymptomatik.A);
            }

            if (leitsysmptomatiken.Contains(Model.Data.Abstractions.HMR.Enumerations.Leitsymptomatik.b))
            {
                heilmittelVerordnungInputType.leitsymptomatiken.Add(Leitsymptomatik.B);
            }

            if (leitsysmptomatiken.Contains(Model.Data.Abstractions.HMR.Enumerations.Leitsymptomatik.c))
            {
                heilmittelVerordnungInputType.leitsymptomatiken.Add(Leitsymptomatik.C);
            }

            if (leitsysmptomatiken.Contains(Model.Data.Abstractions.HMR.Enumerations.Leitsymptomatik.x))
            {
                heilmittelVerordnungInputType.leitsymptomatiken.Add(Leitsymptomatik.X);
            }
            _logger.Trace("convert '{0}' to InputType: Id: '{1}', Leistsymptomatiken: '{2}'",
                          heilmittelverordnung, heilmittelVerordnungInputType.id, string.Join(",", heilmittelVerordnungInputType.leitsymptomatiken.Select((l) => l.ToString())));

            _logger.Trace("convert '{0}' to InputType: finished", heilmittelverordnung);
            return heilmittelVerordnungInputType;
        }

        /// <summary>
        /// Checks the treatment dates of one prescription; unlike the prescription check, it sends
        /// no related earlier cases.
        /// </summary>
        public static async System.Threading.Tasks.Task<IPruefergebnis> PruefeBehandlungstermineByHMR2020ClientAsync(this IHeilmittelverordnung heilmittelverordnung)
        {
            _logger.Trace("PruefeBehandlungstermine: use GraphQL Service");

            using (var unitOfWork = new XPUnitOfWork(heilmittelverordnung.GetDataLayer()))
            {
                var pruefesheilmittelverordnung = heilmittelverordnung;

                if (pruefesheilmittelverordnung.Identity.IsUOID())
                {
                    pruefesheilmittelverordnung = unitOfWork.GetEntityByKey<InsurancePrescription2020>(pruefesheilmittelverordnung.Identity);
                }

                var input = ToVerordnungInputType(pruefesheilmittelverordnung);

                // Uses the same reload rule as the prescription check, and the unit of work again
                // stays open until the call ends.
                return await HMR2020Client.PruefeBehandlungstermineAsync(heilmittelverordnung.GetDataLayer().AccountInfo, input);
            }
        }
        /// <summary>
        /// Asks the service whether long-term remedy need applies; it converts the given instance
        /// directly, without opening a unit of work or reloading a stored copy, so the in-memory
        /// state is what gets checked.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> IsLangfristigerHeilmittelbedarfByHMR2020ClientAsync(this IHeilmittelverordnung heilmittelverordnung)
        {
            _logger.Trace("IsLangfristigerHeilmittelbedarf: use GraphQL Service");

            var pruefesheilmittelverordnung = heilmittelverordnung;

            var input = ToVerordnungInputType(pruefesheilmittelverordnung);

            return await HMR2020Client.IsLangfristigerHeilmittelbedarfAsync(heilmittelverordnung.GetDataLayer().AccountInfo, input);
        }
    }
}
