/*
 * Lists billing codes for groups of service providers, each with an explicit integer value. The
 * values are grouped by provider type under the comment headers, not sorted, so a stored number
 * maps to a member only by its value and never by its position.
 */
namespace sytevel.Model.Data.Abstractions.Preise.Enumerations
{
    public enum Abrechnungscode
    {
        /// <summary>
        /// None is 0, so a field of this type that is never assigned reads as None.
        /// </summary>
        None = 0,
        //Für alle
        SonstigerLeistungserbringer = 65,
        //Masseure und med. Bademeister
        MasseurBadebetrieb = 21,
        /// <summary>
        /// Values within one group are not contiguous: 21 and 61 share this group.
        /// </summary>
        Rehabilitationssport = 61,
        //Krankengymnasten und Physiotherapeuten
        KrankengymnastPhysiotherapeut = 22,
        Funktionstraining = 62,
        //Logopäden
        Logopaede = 23,
        //Sprachtherapeuten
        SprachpaedagogeDiplPaedagoge = 24,
        SonstigeSprachtherapeut = 25,
        LeistungserbringerFuerErgaenzendeRehabilitationsmassnahmen = 63,
        //Ergotherapeuten
        Ergotherapeut = 26,
        //Kurbetrieb
        Krankenhaus = 27,
        Kurbetrieb = 28,
        PraeventionsmassnahmenInAmbulantenKuren = 66,
        //Sonstige
        SonstigerTherapeut = 29,
        AmbulantesRehazentrum = 67,
        SozialpaediatrischeZentren = 68,
        //Podologen
        Podologen = 71,
        //Medizinische Fusspfleger
        MedFusspfleger = 72
    }
}
