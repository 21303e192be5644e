/*
 * Describes one price list entry: a catalog service with its price, co-payment, tax rate and key,
 * plus an optional special form. It can also point to entries applied together with it and to an
 * alternative entry.
 */
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Common.Enumerations;
using sytevel.Model.Data.Abstractions.Katalog;
using sytevel.Model.Data.Abstractions.Preise.Enumerations;

namespace sytevel.Model.Data.Abstractions.Preise
{
    public interface IPreislisteneintrag : IEntity, IInput
    {
        IKatalogeintrag Leistung { get; }
        string Kennung { get; }
        string Bezeichnung { get; set; }
        string Leistungserbringergruppe { get; }
        /// <summary>
        /// Faktor and Bezeichnung are the only settable members; every other member is read-only
        /// through this interface.
        /// </summary>
        double? Faktor { get; set; }
        decimal? Preis { get; }
        decimal? Zuzahlung { get; }
        decimal? Steuersatz { get; }
        Steuerschluessel Steuerschluessel { get; }
        Sonderform? Sonderform { get; }
        IList<IPreislisteneintrag> AnwendenMit { get; }
        IPreislisteneintrag Alternative { get; }
    }
}
