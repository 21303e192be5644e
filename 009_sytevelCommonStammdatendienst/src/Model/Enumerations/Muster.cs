/*
 * Lists the form types that mappings and search requests are tied to, each with a display caption.
 */
using System.Runtime.Serialization;
using sytevel.Common.Attributes;

namespace sytevel.Common.Stammdatendienst.Model.Enumerations
{
    public enum Muster : int
    {
        [EnumMember, ValueAndCaption(Caption = "Muster 13")]
        Muster13 = 13,
        [EnumMember, ValueAndCaption(Caption = "Muster 14")]
        Muster14 = 14,
        [EnumMember, ValueAndCaption(Caption = "Muster 18")]
        Muster18 = 18,
        [EnumMember, ValueAndCaption(Caption = "Muster 16")]
        Muster16 = 16,
        /// <summary>
        /// Muster13Z is 130, not a value between 13 and 18, so code must not treat the values as a
        /// dense range.
        /// </summary>
        [EnumMember, ValueAndCaption(Caption = "Muster 13z")]
        Muster13Z = 130
    }
}
