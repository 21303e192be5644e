/*
 * Gives a read-only view of an appointment: location, texts, cancellation and confirmation state,
 * display colours, start and end times, patient, staff member, recurrence rule, documentation and
 * kind. Group appointments also carry their participants, each participant's own appointment, and
 * optional maximum and current counts.
 */
using System;
using System.Collections.Generic;
using sytevel.Common.Data.Abstractions;
using sytevel.Model.Data.Abstractions.Kartei;
using sytevel.Model.Data.Abstractions.Mandant;
using sytevel.Model.Data.Abstractions.Terminplanung.Enumerations;

namespace sytevel.Model.Data.Abstractions.Terminplanung
{
    public interface ITermin : IEntity, IInput
    {
        /// <summary>
        /// The location is exposed three ways, as an id, a short name and an object, and these can
        /// be read independently.
        /// </summary>
        string StandortId { get; }
        string StandortKurzbezeichnung { get; }
        IStandort Standort { get; }
        string Text { get; }
        string Info { get; }
        /// <summary>
        /// These flags are nullable, so null is a third state beside true and false.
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
        IKarteikarte Patient { get; }
        string PatientID { get; }
        IMitarbeiter Mitarbeiter { get; }
        string Wiederholungsregel { get; }
        string MitarbeiterKurzbezeichnung { get; }
        bool HasDokumentation { get; }
        bool HasPatient { get; }
        bool HasTeilnehmer { get; }
        IBegegnung Dokumentation { get; }
        Termintyp Terminart { get; }

        IList<IKarteikarte> Teilnehmer { get; }

        /// <summary>
        /// The list holds ITermin itself, so one appointment can contain further appointments.
        /// </summary>
        IList<ITermin> TeilnehmerTermine { get; }

        int? TeilnehmerMaximal { get; }
        int? TeilnehmerAnzahl { get; }
    }
}
