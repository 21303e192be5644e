/*
 * Special price item kinds with fixed codes; keine = 0 is the unset default.
 */
namespace sytevel.Model.Data.Abstractions.Preise.Enumerations
{
    public enum Sonderform
    {
        keine = 0,
        Hausbesuchspauschale = 90,
        Kilometergeld = 91,
        Arztbericht = 98,
        Rezeptgebuehr = 99
    }
}
