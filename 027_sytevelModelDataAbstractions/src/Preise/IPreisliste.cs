/*
 * Describes a price list valid from GueltigAb that holds its entries. Contract partners, billing
 * codes, tariff regions and provider groups are held as lists, and the currency is optional.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Preise.Enumerations;
using sytevel.Common.Enumerations;

namespace sytevel.Model.Data.Abstractions.Preise
{
    public interface IPreisliste : IEntity, IInput, ISupportBezeichnung
    {
        IList<IVertragspartner> Vertragspartner { get; }
        IList<IPreislisteneintrag> Preislisteneintraege { get; }
        IList<Abrechnungscode> Abrechnungscodes { get; }
        IList<Tarifkennzeichen> Tarifkennzeichen { get; }
        /// <summary>
        /// Provider groups are plain strings here, unlike the enum-typed lists above.
        /// </summary>
        IList<string> Leistungserbringergruppen { get; }
        DateTime GueltigAb { get; set; }
        Waehrung? Waehrung { get; set; }
    }
}
