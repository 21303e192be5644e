/*
 * Kind of speech-related therapy. Values 1 to 3 use their member name as both stored value and
 * caption.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Daten.Abrechnungsfaelle.Import.Enumerations
{
    /// <summary>
    /// Enumeration der Therapieart.
    /// </summary>
    public enum Therapie
    {
        /// <summary>
        /// Keine is the default 0 and stores and shows empty strings.
        /// </summary>
        [ValueAndCaption("", "")]
        Keine = 0,
        [ValueAndCaption("Stimmtherapie", "Stimmtherapie")] 
        Stimmtherapie = 1,

        [ValueAndCaption("Sprechtherapie", "Sprechtherapie")]
        Sprechtherapie = 2,

        [ValueAndCaption("Sprachtherapie", "Sprachtherapie")] 
        Sprachtherapie = 3
    }
}
