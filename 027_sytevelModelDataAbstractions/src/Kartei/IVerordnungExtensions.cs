/*
 * Builds the validation rules for an IVerordnung and provides the helpers those rules test.
 * GetValidationRules first collects the rules of four other extension classes and then appends its
 * own; each rule pairs a property name with a deferred condition and a deferred message, and each
 * condition describes the invalid case, as its message shows. Because the lambdas capture obj,
 * they read its current values whenever a rule is evaluated, not when the list is built. Most
 * conditions branch on Verordnungstyp and on whether Datum lies after or on/before the cutoff from
 * EndOfHMR2011, while IsErsatzverahren waives some requirements and IsCompatiblityMode adds one.
 */
namespace sytevel.Model.Data.Abstractions.Kartei
{
    using Common.Data.Enumerations;
    using Common.Data.Validation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using sytevel.Model.Data.Abstractions.Abstract.Extensions;
    using sytevel.Model.Data.Abstractions.Rechnungen;
    using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
    using sytevel.Model.Data.Abstractions.HMR.Enumerations;

    public static class IVerordnungExtensions
    {
        public static IEnumerable<ValidationRule> GetValidationRules(this IVerordnung obj)
        {
            // The null check runs eagerly because the lambdas capture obj; without it the failure
            // would only surface later as a NullReferenceException inside a rule.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            var rules = new List<ValidationRule>();
            // The shared rules of the supported interfaces come first, so the returned list keeps
            // that order ahead of the rules added here.
            rules.AddRange(ISupportRezeptkopfExtensions.GetValidationRules(obj));
            rules.AddRange(ISupportFalldatenExtensions.GetValidationRules(obj));
            rules.AddRange(ISupportRechnungszuordnungExtensions.GetValidationRules(obj));
            rules.AddRange(ISupportBezugLeistungserbringerExtensions.GetValidationRules(obj));
            rules.Add(new ValidationRule(
                nameof(obj.KIK),
                () => obj.Verordnungstyp.IsGKV() && obj.KIK == null,
                () => "Die Eigenschaft IK der Krankenkasse (KIK) muss ausgefüllt sein.",
                ExecutionContext.Client));
            // VSNR and Status are waived when IsErsatzverahren holds, that is, when a birth date
            // and a complete address are recorded instead.
            rules.Add(new ValidationRule(
                nameof(obj.VSNR),
                () => obj.Verordnungstyp.IsGKV() && !obj.IsErsatzverahren() && obj.VSNR == null,
                () => "Die Eigenschaft Versichertennummer VSNR muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.Status),
                () => obj.Verordnungstyp.IsGKV() && !obj.IsErsatzverahren() && obj.Status == null,
                () => "Die Eigenschaft Versichertenstatus Status muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.BSNR),
                () => obj.Verordnungstyp.IsGKV() && obj.BSNR == null,
                () => "Die Eigenschaft BSNR muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.LANR),
                () => obj.Verordnungstyp.IsGKV() && obj.LANR == null,
                () => "Die Eigenschaft LANR muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // The `?.` together with `== false` turns a null BSNR into a non-match, so a missing
            // value is reported only by the earlier required-field rule, not twice. ZahnarztGKV is
            // exempt from this format check.
            rules.Add(new ValidationRule(
                nameof(obj.BSNR),
                () => obj.Verordnungstyp.IsGKV()
                    && obj.Verordnungstyp != Verordnungstyp.ZahnarztGKV
                    && obj.BSNR?.IsValidBSNR() == false,
                () => $"Die Betriebsstättennummer (BSNR) '{obj.BSNR}' ist nicht gültig (Formatierungs- oder Plausibilitätsfehler).",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.LANR),
                () => obj.Verordnungstyp.IsGKV()
                    && obj.Verordnungstyp != Verordnungstyp.ZahnarztGKV
                    && obj.LANR?.IsValidLANR() == false,
                () => $"Das Arztnummer (LANR) '{obj.LANR}' ist nicht gültig (Formatierungs- oder Prüfziffernfehler).",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.Diagnosegruppe),
                () => obj.Verordnungstyp.IsHeilmittelGKV() && obj.Diagnosegruppe == null,
                () => "Die Eigenschaft Diagnosegruppe muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.Zuzahlungskennzeichen),
                () => obj.Verordnungstyp.IsHeilmittelGKV() && !obj.Zuzahlungskennzeichen.HasValue,
                () => "Die Eigenschaft Zuzahlungskennzeichen muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.BVG),
                () => obj.Verordnungstyp.IsHeilmittelGKV() && !obj.BVG.HasValue,
                () => "Die Eigenschaft BVG muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.Unfallkennzeichen),
                () => obj.Verordnungstyp.IsHeilmittelGKV() && !obj.Unfallkennzeichen.HasValue,
                () => "Die Eigenschaft Unfallkennzeichen muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.Verordnungsbesonderheit),
                () => obj.Verordnungstyp.IsHeilmittelGKV() && !obj.Verordnungsbesonderheit.HasValue,
                () => "Die Eigenschaft Verordnungsbesonderheit muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.Verordnungsart),
                () => obj.Verordnungstyp.IsHeilmittelGKV() && !obj.Verordnungsart.HasValue,
                () => "Die Eigenschaft Verordnungsart muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // Leitsymptomatiken is required only for dates after the cutoff and not for
            // ZahnarztGKV.
            rules.Add(new ValidationRule(
                nameof(obj.Leitsymptomatiken),
                () => obj.Verordnungstyp.IsHeilmittelGKV()
                    && obj.Verordnungstyp != Verordnungstyp.ZahnarztGKV
                    && obj.Datum > EndOfHMR2011()
                    && !obj.Leitsymptomatiken.Any(),
                () => "Die Eigenschaft Leitsymptomatiken muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // Both null and Heilmittelbereich.keiner count as missing here.
            rules.Add(new ValidationRule(
                nameof(obj.Heilmittelbereich),
                () => obj.Verordnungstyp.IsHeilmittelGKV()
                    && obj.Datum > EndOfHMR2011()
                    && (obj.Heilmittelbereich == null || obj.Heilmittelbereich == Heilmittelbereich.keiner),
                () => "Die Eigenschaft Heilmittelbereich muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // The property name is given as a string literal. The rule applies only when the list
            // contains Leitsymptomatik.x, which then requires the free-text description.
            rules.Add(new ValidationRule(
                "PatientenindividuelleLeitsymptomatik",
                () => obj.Verordnungstyp.IsHeilmittelGKV()
                    && obj.Leitsymptomatiken.Any(x => x == Leitsymptomatik.x)
                    && obj.PatientenindividuelleLeitsymptomatik == null,
                () => "Der Beschreibung der patientenindviduellen Leitsymptomatik muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // For dates after the cutoff, only the values accepted by IsZulaessigTA14 are allowed.
            // Example: Datum one day after the cutoff with Erstverordnung makes IsZulaessigTA14
            // false, so the rule fails. A null Verordnungsart yields false here and is left to the
            // required-field rule above.
            rules.Add(new ValidationRule(
                nameof(obj.Verordnungsart),
                () =>
                {
                    if (obj.Verordnungstyp.IsHeilmittelGKV() && obj.Datum > EndOfHMR2011())
                    {
                        return obj.Verordnungsart?.IsZulaessigTA14() == false;
                    }
                    return false;
                },
                () => $"Die Eigenschaft {nameof(obj.Verordnungsart)} enthält einen für Verordnungen, die nach dem {EndOfHMR2011()} ausgestellt sind, unzulässigen Wert: {obj.Verordnungsart}.",
                 ExecutionContext.Client));
            // Genehmigungsart is required only for dates on or before the cutoff, which is the
            // mirror image of the Heilmittelbereich and Leitsymptomatiken rules.
            rules.Add(new ValidationRule(
                nameof(obj.Genehmigungsart),
                () => obj.Verordnungstyp.IsHeilmittelGKV()
                    && obj.Datum <= EndOfHMR2011()
                    && !obj.Genehmigungsart.HasValue,
                () => "Die Eigenschaft Genehmigungsart muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // For dates on or before the cutoff, only the values accepted by IsZulaessigTA13 are
            // allowed. The two Verordnungsart rules therefore split the range of Datum between
            // them, and no date is checked against both sets.
            rules.Add(new ValidationRule(
                nameof(obj.Verordnungsart),
                () =>
                {
                    if (obj.Verordnungstyp.IsHeilmittelGKV() && obj.Datum <= EndOfHMR2011())
                    {
                        return obj.Verordnungsart?.IsZulaessigTA13() == false;
                    }
                    return false;
                },
                () => $"Die Eigenschaft {nameof(obj.Verordnungsart)} enthält einen für Verordnungen, die bis zum {EndOfHMR2011()} ausgestellt sind, unzulässigen Wert: {obj.Verordnungsart}.",
                 ExecutionContext.Client));
            // For GUV, Unfalltag is demanded only when IsCompatiblityMode is true.
            rules.Add(new ValidationRule(
                nameof(obj.Unfalltag),
                () => obj.Verordnungstyp.IsGUV() && obj.IsCompatiblityMode() && !obj.Unfalltag.HasValue,
                () => "Die Eigenschaft Unfalltag muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // Unlike the null checks elsewhere, an empty string also counts as missing. The
            // message names the alternative that IsErsatzverahren accepts, and an Ersatzverfahren
            // suppresses this rule.
            rules.Add(new ValidationRule(
                nameof(obj.Aktenzeichen),
                () => obj.Verordnungstyp.IsGUV() && !obj.IsErsatzverahren() && string.IsNullOrEmpty(obj.Aktenzeichen),
                () => "Das Aktenzeichen der BG/Unfallkasse muss angegeben werden. Oder erfassen Sie die Geburtsdatum und Anschrift des Patienten.",
                 ExecutionContext.Client));
            // GRV prescriptions need all four of SVNR, MSNR, BKZ and BNR, each checked only
            // against null.
            rules.Add(new ValidationRule(
                nameof(obj.SVNR),
                () => obj.Verordnungstyp.IsGRV() && obj.SVNR == null,
                () => "Die Eigenschaft SVNR muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.MSNR),
                () => obj.Verordnungstyp.IsGRV() && obj.MSNR == null,
                () => "Die Eigenschaft MSNR muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.BKZ),
                () => obj.Verordnungstyp.IsGRV() && obj.BKZ == null,
                () => "Die Eigenschaft BKZ muss ausgefüllt sein.",
                 ExecutionContext.Client));
            rules.Add(new ValidationRule(
                nameof(obj.BNR),
                () => obj.Verordnungstyp.IsGRV() && obj.BNR == null,
                () => "Die Eigenschaft BNR muss ausgefüllt sein.",
                 ExecutionContext.Client));
            // The rules are only built here; none of the conditions has been evaluated yet.
            return rules;
        }

        /// <summary>
        /// The "N" format renders the Guid as 32 lowercase hex digits without hyphens. The method
        /// returns true when any of the twelve characters from index 8 through 19 differs from '0'.
        /// </summary>
        public static bool IsCompatiblityMode(this IVerordnung obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            return obj.Id.ToString("N").Substring(8, 12) != "000000000000";
        }

        /// <summary>
        /// A new DateTime is built on each call. It carries a midnight time, so a Datum later on
        /// that same day compares as after the cutoff.
        /// </summary>
        public static DateTime EndOfHMR2011()
        {
            return new DateTime(2020, 12, 31);
        }

        public static bool IsErsatzverahren(this IVerordnung obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            // All four values must be present. Strasse, PLZ and Ort are tested only against null,
            // so empty strings still count as present.
            return obj.Geburtsdatum.HasValue && obj.Strasse != null && obj.PLZ != null && obj.Ort != null;
        }
    }
}
