using sytevel.Core.bl.XPO.TZalravia.RS.Attributes;
using System;

namespace sytevel.Core.bl.XPO.TZalravia.RS.Enumerations
{
    public static class SupplierKeyExtension
    {
        /// <summary>
        /// Returns a 1 digit string referenced by the received enum object.
        /// </summary>
        public static string GetFirstDigit(this Enum enumeration)
        {
            //
            // Use reflection to obtain the read only attribute (having a name value pair) defined on the 'SupplierKey' enum item
            //            
            var attributes = (SupplierKeyFirstDigitAttribute[])enumeration.GetType().
                                                                GetField(enumeration.ToString()).
                                                                GetCustomAttributes(typeof(SupplierKeyFirstDigitAttribute), false);

            //
            // Cast the attribute to string and return the value
            //
            if (attributes != null && attributes.Length > 0)
                return ((SupplierKeyFirstDigitAttribute)attributes[0]).FirstDigit;

            //
            // Handle null reference
            //
            else
                return enumeration.ToString();
        }

        /// <summary>
        /// Gibt die Leistungserbringergruppe abhängig von der Abrechnungsidentifikation des ausgewählten Enum-Wertes zurück.
        /// </summary>
        private static string GetFirstDigit<TEnum>(this TEnum enumeration) where TEnum : struct, IConvertible
        {
            // The struct and IConvertible constraints still admit non-enum types such as int, so
            // this check runs at runtime.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("TEnum must be an enumerated Type.");
            }
            //
            // Use reflection to obtain the read only attribute (having a name value pair) defined on the 'SupplierKey' enum item
            //            
            var attributes = (SupplierKeyFirstDigitAttribute[])enumeration.GetType().
                                                                GetField(enumeration.ToString()).
                                                                GetCustomAttributes(typeof(SupplierKeyFirstDigitAttribute), false);

            //
            // Cast the attribute to string and return the value
            //
            if (attributes != null && attributes.Length > 0)
                return ((SupplierKeyFirstDigitAttribute)attributes[0]).FirstDigit;

            //
            // Handle null reference
            //
            else
                return enumeration.ToString();
        }

        /// <summary>
        /// Gibt die Leistungserbringergruppe parallel zum Abrechnungscode des ausgewählten Enum-Wertes zurück.
        /// </summary>
        public static SupplierGroupKey GetSupplierGroupKey(this SupplierKey enumeration)
        {
            // Several supplier codes collapse into one group; codes not listed here map by their
            // numeric value, so both enums must keep matching numbers.
            if (enumeration == SupplierKey.Masseur_Badebetrieb ||
                enumeration == SupplierKey.Krankengymnast_Physiotherapeut)
                return SupplierGroupKey.Masseur_Badebetrieb_Krankengymnast_Physiotherapeut;

            if (enumeration == SupplierKey.Logopaede ||
                enumeration == SupplierKey.Sprachpaedagoge_Dipl_Paedagoge ||
                enumeration == SupplierKey.Sonstige_Sprachtherapeut)
                return SupplierGroupKey.Logopaede_Sprachpaedagoge_Dipl_Paedagoge_Sonstige_Sprachtherapeut;

            if (enumeration == SupplierKey.Podologen ||
                enumeration == SupplierKey.Med_Fusspfleger)
                return SupplierGroupKey.Podologen_Med_Fusspfleger;

            return (SupplierGroupKey)Enum.ToObject(typeof(SupplierGroupKey), (int)enumeration);
        }

        /// <summary>
        /// Benötigt für Logopädie, Podologie und MTD, weil dort mehrere SupplierKeys auf einen SupplierGroupKey abgebildet werden.
        /// </summary>
        public static SupplierKey GetAbrechnungscode(this SupplierGroupKey leistungserbringerGruppe, DI.Preferences betriebsEinstelllungen)
        {
            // The shared groups cannot be turned back into a single supplier code, so the code
            // configured in the preferences is used instead.
            switch (leistungserbringerGruppe)
            {
                case SupplierGroupKey.Masseur_Badebetrieb_Krankengymnast_Physiotherapeut:
                case SupplierGroupKey.Logopaede_Sprachpaedagoge_Dipl_Paedagoge_Sonstige_Sprachtherapeut:
                case SupplierGroupKey.Podologen_Med_Fusspfleger:
                    return betriebsEinstelllungen.SupplierKey;
            }

            // Other groups map back by numeric value, mirroring GetSupplierGroupKey.
            return (SupplierKey)leistungserbringerGruppe;
        }

        public static sytevel.Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich GetHeilmittelBereich(this SupplierKey supplierKey)
        {
            // The therapy field is derived from the group, so every code in a shared group gets
            // the same field.
            var gruppe = SupplierKeyExtension.GetSupplierGroupKey(supplierKey);

            if (gruppe == SupplierGroupKey.Masseur_Badebetrieb_Krankengymnast_Physiotherapeut)
                return Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Physiotherapie;

            if (gruppe == SupplierGroupKey.Logopaede_Sprachpaedagoge_Dipl_Paedagoge_Sonstige_Sprachtherapeut)
                return Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Logopaedie;

            if (gruppe == SupplierGroupKey.Podologen_Med_Fusspfleger)
                return Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Podologie;

            if (gruppe == SupplierGroupKey.Ergotherapeut)
                return Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.Ergotherapie;

            // Groups without a therapy field here yield NichtDefiniert instead of throwing.
            return Model.Data.Abstractions.Kartei.Enumerations.Heilmittelbereich.keiner;
        }
    }
}
