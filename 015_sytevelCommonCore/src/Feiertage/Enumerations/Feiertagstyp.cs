using sytevel.Common.Attributes;

namespace sytevel.Common.Core.Feiertage.Enumerations
{
    /// <summary>
    /// Feiertagstyp.<br />
    /// 1 ... "Feiertag"<br />
    /// 2 ... "Halber Feiertag"<br />
    /// </summary>
    public enum Feiertagstyp
    {
        /// <summary>
        /// 1
        /// </summary>
        [ValueAndCaption(Caption = "Feiertag")]
        Feiertag = 1,

        /// <summary>
        /// 2
        /// </summary>
        [ValueAndCaption(Caption = "Halber Feiertag")]
        Halber_Feiertag = 2,
    }
}
