using sytevel.Service.SYREVAN.Enumerations;
using System.Collections.Generic;

namespace sytevel.Service.SYREVAN.Abstractions
{
    /// <summary>
    /// Repräsentiert einen Heilmittel-Verordnungs-Position-Record, unabhängig von technischer Realisierung.
    /// </summary>
    public interface IHeilmittelverordnungPosition
    {
        #region Public Properties

        /// <summary>
        /// Verordnungsdatensatz zu dem die Position gehört
        /// </summary>
        IHeilmittelverordnung Heilmittelverordnung { get; }

        /// <summary>
        /// Laufende Kennung 
        /// </summary>
        string Kennung { get; }

        /// <summary>
        /// Schlüssel des Heilmittels
        /// </summary>
        string Heilmittel { get; }

        /// <summary>
        /// Art des Heilmittels (vorrangig, ergänzend, Sonderposition)
        /// </summary>
        Heilmittelart Heilmittelart { get; }

        /// <summary>
        /// Einzelnachweise
        /// </summary>
        IEnumerable<IEinzelnachweis> Einzelnachweise { get; }

        /// <summary>
        /// Therapiefrequenzen mehrere Codes innerhalb der Position sind durch '-' getrennt
        /// 02 = 2 x in der Woche
        /// 03 = 3 x in der Woche
        /// 04 =  4 x in der Woche
        /// 05 =  5 x in der Woche
        /// 06 =  6 x in der Woche
        /// 07 = 7 x in der Woche
        /// 08 =  2 x im Monat
        /// 09=  6 x im Monat
        /// 10 =  8 x im Monat
        /// 11 =  12 x im Monat
        /// 12 =  3 x im Monat
        /// 13 =   4 x im Monat
        /// 14 = 9 x im Monat
        /// 15 = 10 x im Monat
        /// 16 = 1 x im Monat
        /// </summary>
        string Frequenz { get; }

        /// <summary>
        /// Menge der für die Position verordneten Einheiten
        /// </summary>
        int Menge { get; }

        /// <summary>
        /// Faktor der Position je Einheit.
        /// </summary>
        double Faktor { get; }
        #endregion Public Properties
    }
}
