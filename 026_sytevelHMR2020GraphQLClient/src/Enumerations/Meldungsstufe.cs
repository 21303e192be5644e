/*
 * Three Meldungsstufe levels with implicit values 0, 1 and 2 in declaration order.
 */
namespace sytevel.HMR2020.GraphQL.Client.Enumerations
{
    public enum Meldungsstufe
    {
        Information,
        Warnung,
        Fehler
    }
}
