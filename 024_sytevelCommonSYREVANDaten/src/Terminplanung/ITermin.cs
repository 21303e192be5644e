/*
 * Describes a read-only appointment entity that ties a Standort, a patient, an employee, optional
 * documentation and group participants together, and defines Terminart, the kinds of appointment.
 * Every member is get-only, so the interface only exposes reading; nullable flags and dates let an
 * implementation report a value as absent rather than as false or a default date.
 */
using sytevel.Common.Attributes;
using sytevel.Common.Core.Daten;
using sytevel.Common.SYREVAN.Daten.Kartei;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Common.SYREVAN.Daten.Stammdaten.Enumerationen;
using System;
using System.Collections.Generic;

namespace sytevel.Common.SYREVAN.Daten.Terminplanung
{
    public interface ITermin : IEntity
    {
        string StandortID { get; }
        string StandortKurzbezeichnung { get; }

        IStandort Standort { get; }

        string Text { get; }
        string Info { get; }

        /// <summary>
        /// Nullable, so callers testing for cancellation must handle null as well as true and
        /// false.
        /// </summary>
        bool? IsAbgesagt { get; }
        string Absagegrund { get; }

        bool? IsBestaetigt { get; }

        string Leistung { get; }
        string LeistungMitarbeiterText { get; }
        string LeistungPatientenText { get; }

        string BackgroundColor { get; }
        string FontColor { get; }

        string Zeitraum { get; }

        DateTime? StartDateTime { get; }
        DateTime? EndDateTime { get; }

        IPatient Patient { get; }

        string PatientID { get; }

        IMitarbeiter Mitarbeiter { get; }

        string Wiederholungsregel { get; }

        string MitarbeiterKurzbezeichnung { get; }

        bool HasDokumentation { get; }
        bool HasPatient { get; }
        bool HasTeilnehmer { get; }

        IDokumentation Dokumentation { get; }

        /// <summary>
        /// Qualified because Terminart lives in the nested Terminplanung.Enumerationen namespace,
        /// which no using imports; the name Enumerationen resolves to that nested namespace, not to
        /// the imported Stammdaten one.
        /// </summary>
        Enumerationen.Terminart Terminart { get; }

        IEnumerable<IPatient> Teilnehmer { get; }

        IEnumerable<ITermin> TeilnehmerTermine { get; }

        int? TeilnehmerMaximal { get; }
        int? TeilnehmerAnzahl { get; }
    }

    namespace Enumerationen
    {
        /// <summary>
        /// Each member carries a display caption through ValueAndCaption; underlying values follow
        /// declaration order, Einzeltermin 0 up to Sonderzeichentermin 9, so inserting a member
        /// renumbers every later one.
        /// </summary>
        public enum Terminart
        {
            [ValueAndCaption(Caption = "Einzeltermin")]
            Einzeltermin,
            [ValueAndCaption(Caption = "Gruppentermin")]
            Gruppentermin,
            [ValueAndCaption(Caption = "Patiententermin")]
            Patiententermin,
            [ValueAndCaption(Caption = "Wahltermin")]
            Wahltermin,
            [ValueAndCaption(Caption = "Mitarbeitertermin")]
            Mitarbeitertermin,
            [ValueAndCaption(Caption = "Ad-Hoc Gruppentermin")]
            AdHocGruppentermin,
            [ValueAndCaption(Caption = "Gruppencontainer")]
            Gruppencontainer,
            [ValueAndCaption(Caption = "Ad-Hoc Gruppencontainer")]
            AdHocGruppencontainer,
            [ValueAndCaption(Caption = "Stationstermin")]
            Stationstermin,
            [ValueAndCaption(Caption = "Sonderzeichentermin")]
            Sonderzeichentermin
        }
    }
}
