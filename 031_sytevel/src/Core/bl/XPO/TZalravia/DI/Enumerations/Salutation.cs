using sytevel.Common.Attributes;

namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations {

    /// <summary>
    /// Werteliste für die Briefanrede
    /// Ziffer 1 = Anrede
    /// Ziffer 2 = Vorname
    /// Ziffer 3 = Familienname
    /// Ziffer 4 = Sonderregelungen (L=Lastname, F=FirstName, T=Title, S=Sex = Geschlecht, R=Adding e text if sex = f)
    /// </summary>
    public enum Salutation {
        /// <summary>
        /// Default has number 0 while the older salutation keeps 11; changing either number alters
        /// what already-stored values mean.
        /// </summary>
        [ValueAndCaption(Caption = "Sehr geehrte Damen und Herren")]
        Default = 0, //bisher 11 für TPBCL-MultiPla-Parameter
        /// <summary>
        /// The %R, %S, %T and %L placeholders are filled in from the recipient's data, following
        /// the digit rules in the summary.
        /// </summary>
        [ValueAndCaption(Caption = "Sehr geehrte%R %S %T %L")]
        DearMadamOrSirWithLastname = 10,
        [ValueAndCaption(Caption = "Sehr geehrte%R %S %T")]
        DearMadamOrSir = 11, //alt Default
        [ValueAndCaption(Caption = "Hallo %F")]
        HelloFirstName = 20,
        [ValueAndCaption(Caption = "Liebe%R %F")]
        DearFirstName = 21,
        [ValueAndCaption(Caption = "Guten Tag %T %F %L")]
        GutenTagVornameNachname = 30,
        /// <summary>
        /// These captions use an asterisk in place of %R, so the ending is handled differently from
        /// the entries above.
        /// </summary>
        [ValueAndCaption(Caption = "Sehr geehrt* %T %F %L")]
        SehrGeehrtVornameNachname = 31,
        [ValueAndCaption(Caption = "Lieb* %F %L")]
        LiebVornameNachname = 32,
    }
}
