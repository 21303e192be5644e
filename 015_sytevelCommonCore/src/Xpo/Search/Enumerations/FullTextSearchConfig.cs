/*
 * Each member's attribute pairs a string value with a display caption; members are implicitly
 * numbered 0 to 2.
 */
using sytevel.Common.Attributes;

namespace sytevel.Common.Core.Xpo.Search.Enumerations
{
    public enum FullTextSearchConfig
    {
        [ValueAndCaption("simple", "Exakt")]
        Simple,

        [ValueAndCaption("german", "Deutsch")]
        German,

        [ValueAndCaption("english", "Englisch")]
        English
    }
}
