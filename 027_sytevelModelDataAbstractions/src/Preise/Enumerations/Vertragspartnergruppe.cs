/*
 * Lists the groups a contract partner can belong to, using sparse codes.
 * EinzelnerLeistungserbringer is 0 and is therefore the default of an unset Gruppe.
 */
namespace sytevel.Model.Data.Abstractions.Preise.Enumerations
{
    public enum Vertragspartnergruppe
    {
        EinzelnerLeistungserbringer = 0,
        GKV = 10,
        GRV = 11,
        GUV = 12,
        Sozialhilfe = 13,
        Privat = 16,
        Podologen = 39,
        Logopaeden = 40,
        Masseure = 43,
        Physiotherapeuten = 44,
        Ergotherapeuten = 48,
        Fruefoerderung = 49,
        Beihilfe = 93
    }
}
