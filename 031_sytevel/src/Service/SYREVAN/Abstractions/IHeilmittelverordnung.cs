using sytevel.Common.Core.Validation;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Data.Abstractions;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.RS;
using sytevel.Model.Data.Abstractions.HMR.Enumerations;
using sytevel.Model.Data.Abstractions.Kartei.Enumerations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IEntity = sytevel.Common.Core.Xpo.IEntity;

namespace sytevel.Service.SYREVAN.Abstractions
{
    /// <summary>
    /// Repräsentiert einen Heilmittel-Verordnungs-Datensatz, unabhängig von technischer Realisierung.
    /// </summary>
    public interface IHeilmittelverordnung : IEntity, IXPSessionProvider, IXPNotifyDataErrorInfo, INotifyDataErrorInfo, ISupportObjectDescriptor, ISupportIdDescriptor, ISupportSessionDescriptor, ISupportEntityServer, ISupportICD
    {
        #region Public Properties

        /// <summary>
        /// Exposed read-only here; any changes go through the implementing record, not this
        /// contract.
        /// </summary>
        Company Betrieb { get; }

        /// <summary>
        /// Price group of the prescription, also read-only through this contract.
        /// </summary>
        Group Preisgruppe { get; }

        /// <summary>
        /// Belegnummer, Folgeverordnung, Zähler pro Quartal
        /// </summary>
        String Belegnummer { get; }

        /// <summary>
        /// Fallnummer, Iter I = 1, Iter II = 2, Iter III = 3, Verordnung = 4 
        /// </summary>
        String Fallnummer { get; }

        /// <summary>
        /// Patient Nummer P + ein beliebig zu vergebener 5-stelliger alphanummerischer Wert.
        /// </summary>
        String PatientId { get; }

        /// <summary>
        /// Datum an dem Patienten definitiv behandelt worden ist (genehmigung > datum < gültigkeit).
        /// </summary>
        DateTime? Datum { get; }

        /// <summary>
        /// Diagnosegruppen in denen sich die behandelte ICD-Codes befinden.
        /// </summary>
        String Diagnosegruppe { get; }

        /// <summary>
        /// Geburtsdatum des Patienten
        /// </summary>
        DateTime? Geburtsdatum { get; }

        /// <summary>
        /// ArztnNummer der letzten Folgeverordnung vor Genehmigungsanfrage.
        /// </summary>
        String Arztnnummer { get; }

        /// <summary>
        /// Genehmigung soweit bereits vorhanden, sonst "?"
        /// </summary>
        String Genehmigungsnummer { get; }

        /// <summary>
        /// Genehmigungsdatum in der Regel also das Datum der Rückmeldung der Krankenkasse kann natürlich auch Datum der vollständigen Besonderen Verordnung sein.
        /// </summary>
        DateTime? Genehmigungsdatum { get; }

        /// <summary>
        ///  Dringlicher Behandlungsbedarf, 'm' soweit notwendig, 'v' sonst (Vergleiche Gültigkeitszeitraum).
        /// </summary>
        bool IsDringlicherBehandlungsbedarf { get; }

        /// <summary>
        ///  Betragsfrei ,'2'= ,'3' = vor oder nach vorgeschriebenem Tag, '4' = nicht am vorgeschriebenen Ort ,'6' = Ausnahme entsprechend Therapie. 
        /// </summary>
        InsurancePermissionType Genehmigungsart { get; }

        /// <summary>
        ///  Heilmittelbereich, ,'1'=AMTS, '2'=NEMTS, '3'=Spitzensport, '4' =Tauchsport oder Herberband
        /// </summary>
        Heilmittelbereich HeilmittelBereich { get; }

        /// <summary>
        /// Verordnungsart, '2'=ohne Besondere Verordnung (Bonus behandelbar), '3'= ohne Besondere Verordnung (Malus behandelbar ), '4' = Besondere Verordnung 
        /// </summary>
        Verordnungsart Verordnungsart { get; }

        /// <summary>
        /// Verordnungsbesonderheit w = Wundbehandlung bei der auch Abweichungen von der Frequenz zugelässig sind, b = bei Hausbesuch, s= bei Hausbesuch wegen schwerer Mobilitätsbehinderung
        /// </summary>
        CareSpecifics Verordnungsbesonderheit { get; }

        ///<summary>
        /// Therapiefrequenzen mehrere Codes innerhalb der Position sind durch '-' getrennt
        /// 02 = 2  x in der Woche
        /// 03 = 3  x in der Woche
        /// 04 = 4  x in der Woche
        /// 05 = 5  x in der Woche
        /// 06 = 6  x in der Woche
        /// 07 = 7  x in der Woche
        /// 08 = 2  x im Monat
        /// 09=  6  x im Monat
        /// 10 = 8  x im Monat
        /// 11 = 12 x im Monat
        /// 12 = 3  x im Monat
        /// 13 = 4  x im Monat
        /// 14 = 9  x im Monat
        /// 15 = 10 x im Monat
        /// 16 = 1  x im Monat
        /// </summary>
        string Therapiefrequenz { get; }

        /// <summary>
        /// Regelfallnummer Erläuterung: es muss angegeben werden, bei welcher Krankheit/Krankheitsbild im Behandlungsplan ein Heilmittel der Regelfallkatalog
        /// vorliegt. Es gibt dementsprechend unterschiedliche Werte bei der Diagnosezuordnung. Falls ein Heilmittel nicht im Regelfallkatalog vorliegt, ist die Regelfallnummer 99
        /// anzugeben. Zugriff auf Stammdaten: HMVregelkatalog -->bzw. können soll Übernahme ins HMVregelfall
        /// </summary>
        int Regelfallnummer { get; }

        /// <summary>
        /// Leitsymptomatik Erläuterung: sie besteht aus einem Buchstaben und 2 Ziffern. Welche Leitsymptomatik im Behandlungsplan anzugebn ist, ist abhängig von der Krankheit,
        /// die bei der Regelfall-Nummer zugeordnet wird. Die Leitsymptomatiken gibt es je Satz zugehöriger Regelfall-Nummern.
        /// </summary>
        IEnumerable<Leitsymptomatik> GetLeitsymptomatiken();

        #endregion Public Properties
        #region Public Members

        /// <summary>
        /// Each returned position points back to this prescription through its Heilmittelverordnung
        /// property, so both sides must refer to the same record.
        /// </summary>
        IEnumerable<IHeilmittelverordnungPosition> GetHeilmittelverordnungPositionen();

        #endregion Public Members
    }
}
