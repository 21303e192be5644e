/*
 * Prescription form classification. Most integers equal the stored code; for example, Muster_14 is
 * 14 with value "14". Muster_F24XX is the exception: it stores "F24XX" but is numbered 24.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    /// <summary>
    /// Enumeration der Klassifikation des Verordnungsmusters.
    /// </summary>
    public enum Klassifikation
    {
        /// <summary>
        /// None stores "00" with an empty caption, and as 0 it is also the value of an unset field.
        /// </summary>
        [ValueAndCaption("00", "")]
        None = 0,

        [ValueAndCaption("13", " Muster 13")] 
        Muster_13 = 13,

        [ValueAndCaption("18", "Muster 18")] 
        Muster_18 = 18,

        [ValueAndCaption("14", "Muster 14")] 
        Muster_14 = 14,

        [ValueAndCaption("16", "Muster 16")] 
        Muster_16 = 16,

        [ValueAndCaption("F24XX", "F24XX")] 
        Muster_F24XX = 24,

        [ValueAndCaption("56", "Muster 56")] 
        Muster_56 = 56
    }
}
