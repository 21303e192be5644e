/*
 * Payment type enum whose default zero value is Unbekannt, followed by two kinds.
 */
namespace sytevel.Common.Abrechnungsdienst.Model.Enumerations
{
    public enum Zahlungstyp
    {
        Unbekannt = 0,
        Finanzierung = 1,  
        Zahlung = 2, 
    }
}
