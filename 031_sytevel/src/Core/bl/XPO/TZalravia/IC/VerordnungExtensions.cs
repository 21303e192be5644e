/*
 * Copies and splits prescription cases (_InvoiceCase) of one patient. Each step runs in its own
 * unit of work on the default data layer and commits before its result is handed back. Kopieren
 * creates a new case of the source's runtime type, copies its plain persistent values and, if
 * asked, its Leistungsvorlagen, then returns the copy loaded in the caller's session. Aufteilen
 * calls Kopieren without templates. It then either duplicates the templates and their
 * Einzelfallnachweise, or moves the records dated on or after a cut-off day, with their share of
 * the quantity, to the copy. Afterwards it reloads the source and recalculates it.
 */
using System;
using System.Linq;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Core;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Core.Xpo.Extensions;
using sytevel.Core.bl.XPO.TZalravia.Database;
using sytevel.Core.bl.XPO.TZalravia.IC;
using IgnoreKopierenAttribute = sytevel.Common.Core.Xpo.Attributes.IgnoreKopieren;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    public static class VerordnungExtensions
    {
        /// <summary>
        /// Receives one debug line for each copied property, template and record.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Works on a separate unit of work, so the source is first fetched again by UOID there.
        /// The new case is created through the patient with the source's runtime type and
        /// DocumentType. It returns default(TEntity) only when no UOID was obtained after the
        /// commit.
        /// </summary>
        public static TEntity Kopieren<TEntity>(this TEntity sourceVerordnung, bool includeLeistungsvorlagen = true)
            where TEntity : _InvoiceCase
        {
            var result = default(TEntity);
            var ziel_verordnung_uoid = string.Empty;
            using (var uow = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateUnitOfWork())
            {
                var quelle_verordnung = uow.GetEntityByKey<_InvoiceCase>(sourceVerordnung.UOID);
                var ziel_verordnung = (_InvoiceCase) quelle_verordnung.Patient.AddCase(quelle_verordnung.GetType(),
                    quelle_verordnung.DocumentType);

                // Only simple, writable, public, non-key, non-generated values are copied, so
                // collections, associations, custom members and ObjectType keep whatever AddCase
                // gave the new case.
                foreach (var i in sourceVerordnung.Session.GetClassInfo(quelle_verordnung).PersistentProperties.OfType<XPMemberInfo>())
                {
                    if (i.HasAttribute(typeof(IgnoreKopierenAttribute))) continue;
                    if (i is XPCustomMemberInfo) continue;
                    if (i.IsCollection) continue;
                    if (i.Name.Equals("ObjectType", StringComparison.OrdinalIgnoreCase)) continue;
                    if (i.IsKey) continue;
                    if (i.IsManyToMany) continue;
                    if (!i.IsPublic) continue;
                    if (i.IsReadOnly) continue;
                    if (i.IsAssociationList) continue;
                    if (i.IsAutoGenerate) continue;

                    // Values are copied as they stand, so a reference property ends up pointing to
                    // the same related object as the source.
                    i.SetValue(ziel_verordnung, i.GetValue(quelle_verordnung));
                    _logger.Debug("Kopieren -> Quelle: '{0}', Eigenschaft: '{1}' - '{2}', Ziel: '{3}'",
                        sourceVerordnung.DisplayCaption,
                        i.Name,
                        i.GetValue(quelle_verordnung),
                        ziel_verordnung.DisplayCaption);
                }

                // Runs after the property loop, so it overrides any copied creation date.
                // Aufteilen later sets it back to the source's date.
                ziel_verordnung.CreationDate = DateTime.Today;

                if (includeLeistungsvorlagen && quelle_verordnung.Leistungsvorlagen.Any())
                {
                    // Iterates a snapshot of the source's templates. The price is passed only when
                    // IsEinzelpreisGeaendert is set, otherwise 0 is passed.
                    foreach (var sourceLeistungsvorlage in quelle_verordnung.Leistungsvorlagen.ToList())
                    {
                        var verordnung = ziel_verordnung.AddLeistungsvorlage(sourceLeistungsvorlage.Leistung,
                            sourceLeistungsvorlage.Menge, sourceLeistungsvorlage.Frequenz, sourceLeistungsvorlage.Einheiten,
                            sourceLeistungsvorlage.Faktor, sourceLeistungsvorlage.IsEinzelpreisGeaendert ? sourceLeistungsvorlage.Einzelpreis : 0);

                        _logger.Debug("Kopieren -> Ziel: '{0}', Leistungsvorlage: '{1}'", ziel_verordnung.DisplayCaption, verordnung.DisplayCaption);
                    }
                }

                uow.CommitChanges();
                // Read after the commit, so the key belongs to a stored object.
                ziel_verordnung_uoid = ziel_verordnung.UOID;
            }

            if (!string.IsNullOrEmpty(ziel_verordnung_uoid))
            {
                // Loads the committed copy into the caller's session so the result lives alongside
                // sourceVerordnung and not in the disposed unit of work.
                result = sourceVerordnung.Session.GetEntityByKey<TEntity>(ziel_verordnung_uoid);
            }

            return result;
        }

        /// <summary>
        /// Splits a prescription at stichtag, or duplicates it entirely when isDuplikat is true.
        /// Billed prescriptions (Flowstate at or above Invoiced) are rejected, and stichtag may
        /// be null only for a duplicate.
        /// </summary>
        public static TEntity Aufteilen<TEntity>(this TEntity sourceVerordnung, DateTime? stichtag, bool isDuplikat)
            where TEntity : _InvoiceCase
        {
            ExceptionFactory.ThrowIf(sourceVerordnung.Flowstate >= Enumerations.Flowstate.Invoiced, "'{0}' wurde bereits abgerechenet. Abgerechnete Verordnungen können nicht augeteilt werden.", sourceVerordnung.DisplayCaption);
            // A duplicate needs no cut-off day, because stichtag is read only on the split path.
            ExceptionFactory.ThrowIf(!stichtag.HasValue && !isDuplikat, "'{0}' kann nicht augeteilt werden. Bitte geben Sie einen Stichtag an.", sourceVerordnung.DisplayCaption);

            // This copy is committed on its own. If the following unit of work fails before its
            // commit, the new empty case still exists.
            var ziel_verordnung = Kopieren(sourceVerordnung, false);

            using (var uow = CurrentDatabase.GetDefaultDataLayer<TZalraviaDataLayer>().CreateUnitOfWork())
            {
                var quelle_verordnung = uow.GetEntityByKey<_InvoiceCase>(sourceVerordnung.UOID);
                var _ziel_verordnung = uow.GetEntityByKey<_InvoiceCase>(ziel_verordnung.UOID);

                // Undoes Kopieren's setting of today's date, so the split part keeps the source's
                // creation date.
                _ziel_verordnung.CreationDate = quelle_verordnung.CreationDate;

                // "Ausnahme setzen"
                if (_ziel_verordnung != null &&
                    _ziel_verordnung.IsInstanceOf<_InsuranceInvoiceCase>() &&
                    !isDuplikat)
                {
                    // Applies only when splitting an insurance case, never for a duplicate; only
                    // prescriptions carry a standard case number.
                    var zielIC = (_InsuranceInvoiceCase) _ziel_verordnung;
                    // Only prescriptions receive the value 99. Every other insurance case type
                    // only gets IsSuppressCoPaymentBase set.
                    if (zielIC is _InsurancePrescription zielPrescription)
                        zielPrescription.Regelfallnummer = 99;
                    zielIC.IsSuppressCoPaymentBase = true;
                }

                if (quelle_verordnung.Leistungsvorlagen.Any())
                {
                    // Iterates a snapshot, because the split path reassigns templates to the
                    // target and changes the live collection while looping.
                    foreach (var quelleLeistungsvorlagen in quelle_verordnung.Leistungsvorlagen.ToList())
                    {
                        if (isDuplikat)
                        {
                            var zielLeistungsvorlagen = _ziel_verordnung.AddLeistungsvorlage(quelleLeistungsvorlagen.Leistung,
                                quelleLeistungsvorlagen.Menge, quelleLeistungsvorlagen.Frequenz, quelleLeistungsvorlagen.Einheiten,
                                quelleLeistungsvorlagen.Faktor, quelleLeistungsvorlagen.IsEinzelpreisGeaendert ? quelleLeistungsvorlagen.Einzelpreis : 0);
                            
                            _logger.Debug("Aufteilen -> Ziel: '{0}', Leistungsvorlage: '{1}', Menge: '{2}'", _ziel_verordnung.DisplayCaption, zielLeistungsvorlagen.DisplayCaption, zielLeistungsvorlagen.Menge);

                            var quelleEinzelfallnachweise = quelleLeistungsvorlagen.Einzelfallnachweise.ToList();
                            if (quelleEinzelfallnachweise.Any())
                            {
                                foreach (var 
                                    quelleEinzelfallnachweis in quelleEinzelfallnachweise)
                                {
                                    // Datum.Value requires every record of a duplicated template
                                    // to carry a date; a null date throws
                                    // InvalidOperationException here.
                                    var zielEinzelfallnachweis = _ziel_verordnung.AddEinzelfallnachweis(quelleEinzelfallnachweis.Leistung,
                                    quelleEinzelfallnachweis.Behandler, quelleEinzelfallnachweis.Datum.Value, quelleEinzelfallnachweis.Begruendung);
                                    
                                    _logger.Debug("Aufteilen -> Ziel: '{0}', Leistungsvorlage: '{1}', Einzelfallnachweis: '{2}'", _ziel_verordnung.DisplayCaption, zielLeistungsvorlagen.DisplayCaption, zielEinzelfallnachweis.DisplayCaption);
                                }
                            }
                        }
                        else
                        {
                            // The comparison is lifted over nullable values, so records without a
                            // Datum never count as on or after the cut-off day.
                            var einzelfallnachweise = quelleLeistungsvorlagen.Einzelfallnachweise.Where(e => e.Datum >= stichtag).ToList();
                            // Held as a double so it can be subtracted from and compared with
                            // Menge.
                            double anzahlEinzelfallnachweise = einzelfallnachweise.Count;

                            if (einzelfallnachweise.Any())
                            {
                                // If the records on or after the cut-off day use up the whole
                                // quantity, the template itself moves. For example, Menge 4 with 4
                                // such records moves the template and those records to the target
                                // unchanged.
                                if (quelleLeistungsvorlagen.Menge - anzahlEinzelfallnachweise == 0)
                                {
                                    quelleLeistungsvorlagen.Verordnung = _ziel_verordnung;

                                    foreach (var einzelfallnachweis in einzelfallnachweise)
                                    {
                                        einzelfallnachweis.Verordnung = _ziel_verordnung;
                                    }
                                }
                                else
                                {
                                    // A partial share becomes a new template on the target whose
                                    // Menge equals the number of moved records. The source keeps
                                    // the remainder, so the total quantity stays the same.
                                    Leistungsvorlage zielLeistungsvorlagen = _ziel_verordnung.AddLeistungsvorlage(
                                        quelleLeistungsvorlagen.Leistung, anzahlEinzelfallnachweise, quelleLeistungsvorlagen.Frequenz,
                                        quelleLeistungsvorlagen.Einheiten, quelleLeistungsvorlagen.Faktor, quelleLeistungsvorlagen.IsEinzelpreisGeaendert ? quelleLeistungsvorlagen.Einzelpreis : 0);

                                    _logger.Debug("Aufteilen -> Ziel: '{0}', Leistungsvorlage: '{1}', Menge: '{2}'", _ziel_verordnung.DisplayCaption, zielLeistungsvorlagen.DisplayCaption, zielLeistungsvorlagen.Menge);

                                    foreach (var einzelfallnachweis in einzelfallnachweise)
                                    {
                                        // Each moved record is attached to both the new template
                                        // and the target case, so both links agree.
                                        einzelfallnachweis.Leistungsvorlage = zielLeistungsvorlagen;
                                        einzelfallnachweis.Verordnung = _ziel_verordnung;
                                    }

                                    // Example: Menge 10 with 4 records dated on or after stichtag
                                    // leaves 6 on the source template and 4 on the new one.
                                    quelleLeistungsvorlagen.Menge = quelleLeistungsvorlagen.Menge - anzahlEinzelfallnachweise;
                                }
                            }

                            
                        }
                    }
                }

                uow.CommitChanges();
            }

            // The changes were committed through another unit of work, so the caller's objects are
            // stale until they are reloaded.
            ziel_verordnung.Reload();
            sourceVerordnung.Reload();

            sourceVerordnung.Einzelfallnachweise.Reload();
            sourceVerordnung.Leistungsvorlagen.Reload();

            // Each template's records are refreshed too, because records may have been moved
            // between templates.
            foreach (var leistungsvorlage in sourceVerordnung.Leistungsvorlagen)
                leistungsvorlage.Einzelfallnachweise.Reload();

            // Recalculates the source after its quantities and records changed. The copy returned
            // to the caller is only reloaded, not recalculated.
            sourceVerordnung.Calculate(false);

            return ziel_verordnung;
        }
    }
}
