/*
 * Represents a special-character entry for a staff member over a time span and exposes it through
 * ITermin, so it can be handled like other appointment kinds. Most ITermin members return fixed
 * values: no patient, participants, documentation or service text, never cancelled or confirmed,
 * and Terminart.Sonderzeichentermin. Bezeichnung and Mitarbeiter are resolved lazily and cached in
 * fields. The caption comes from the Byte value and the linked Sonderzeichen, and the staff member
 * from a DI.Provider query on MitarbeiterUOID.
 */
#region

using DevExpress.Xpo;
using sytevel.Common.Core.Daten;
using sytevel.Common.SYREVAN.Daten.Extensions;
using sytevel.Common.SYREVAN.Daten.Kartei;
using sytevel.Common.SYREVAN.Daten.Stammdaten;
using sytevel.Common.SYREVAN.Daten.Terminplanung;
using sytevel.Common.SYREVAN.Daten.Terminplanung.Enumerationen;
using sytevel.Core.bl.XPO.TZalravia.DI;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
  [Persistent("SonderzeichenTermin")]
  public class SonderzeichenTermin : SchedulerEntity, ITermin, IEntity
  {
    private DateTime? startDateTime;
    private DateTime? endDateTime;
    private string dienstplan;
    private string mitarbeiterUOID;
    private string byteString;
    private string bezeichnung;
    private Sonderzeichen sonderzeichen;

    public SonderzeichenTermin(Session session) : base(session) { }

    string IEntity.ID => Identity;

    [Persistent("StartDateTime")]
    public DateTime? StartDateTime
    {
      get => startDateTime;
      set => SetPropertyValue(nameof(StartDateTime), ref startDateTime, value);
    }

    [Persistent("EndDateTime")]
    public DateTime? EndDateTime
    {
      get => endDateTime;
      set => SetPropertyValue(nameof(EndDateTime), ref endDateTime, value);
    }

    [Persistent("Dienstplan")]
    [Size(32)]
    public string Dienstplan
    {
      get => dienstplan;
      set => SetPropertyValue(nameof(Dienstplan), ref dienstplan, value);
    }

    /// <summary>
    /// A StandortID of "XMIG" is reported as no location; StandortKurzbezeichnung below applies the
    /// same mapping.
    /// </summary>
    string ITermin.StandortID
    {
      get { return (this.StandortID == "XMIG") ? (null) : (StandortID); }
    }

    string ITermin.StandortKurzbezeichnung
    {
      get { return (this.StandortID == "XMIG") ? (null) : (StandortKurzbezeichnung); }
    }

    IStandort ITermin.Standort => Standort;

    [NonPersistent]
    public string Bezeichnung
    {
      // Computed once and kept: Byte "X" yields "_", otherwise the Sonderzeichen's Bezeichnung,
      // falling back to Byte when that is null or empty. Later changes to Byte or Sonderzeichen do
      // not refresh it. Only a null result, such as a null Byte with no Sonderzeichen, is
      // recomputed on the next read.
      get
      {
        if (bezeichnung == null)
        {
          if (Byte != "X")
          {
            bezeichnung = Sonderzeichen?.Bezeichnung;

            if (string.IsNullOrEmpty(bezeichnung))
            {
              bezeichnung = Byte;
            }
          }
          else
          {
            bezeichnung = "_";
          }
        }

        return bezeichnung;
      }
    }

    string ITermin.Text => Bezeichnung;

    string ITermin.Info => string.Empty;

    bool? ITermin.IsAbgesagt => false;

    bool? ITermin.IsBestaetigt => false;

    string ITermin.Leistung => string.Empty;

    string ITermin.LeistungMitarbeiterText => string.Empty;

    string ITermin.LeistungPatientenText => string.Empty;

    [NonPersistent]
    public string BackgroundColor => this.GetBackgroundColor(Sonderzeichen?.Color, string.Empty);

    string ITermin.BackgroundColor => BackgroundColor;

    [NonPersistent]
    public string FontColor => this.GetFontColor();

    string ITermin.FontColor => FontColor;

    string ITermin.Zeitraum => this.GetDisplayZeitraum();

    DateTime? ITermin.StartDateTime => this.StartDateTime;

    DateTime? ITermin.EndDateTime
    {
      // Expects both times to be set. One second is taken off only when the two fall on different
      // weekdays and both sit at 00:00, with seconds not checked. So an entry from Monday 00:00 to
      // Tuesday 00:00 reports Monday 23:59:59 and ends on its last covered day; any other pair
      // keeps EndDateTime as stored.
      get { return (this.EndDateTime.Value.DayOfWeek == this.StartDateTime.Value.DayOfWeek) || (this.StartDateTime.Value.TimeOfDay.Hours != 0) || (this.StartDateTime.Value.TimeOfDay.Minutes != 0) || (this.EndDateTime.Value.TimeOfDay.Hours != 0) || (this.EndDateTime.Value.TimeOfDay.Minutes != 0) ? (this.EndDateTime) : (this.EndDateTime.Value.AddSeconds(-1)); }
    }

    IPatient ITermin.Patient => null;

    string ITermin.PatientID => null;

    IMitarbeiter ITermin.Mitarbeiter => Mitarbeiter;

    string ITermin.Wiederholungsregel => string.Empty;

    /// <summary>
    /// ExplicitLoading asks XPO to fetch the referenced Sonderzeichen together with the loaded
    /// entries; that object supplies Bezeichnung and the background color.
    /// </summary>
    [ExplicitLoading]
    [Persistent("SonderzeichenID")]
    [Association]
    public Sonderzeichen Sonderzeichen
    {
      get => sonderzeichen;
      set => SetPropertyValue(nameof(Sonderzeichen), ref sonderzeichen, value);
    }

    [Persistent("Mitarbeiter")]
    [Size(32)]
    public string MitarbeiterUOID
    {
      get => mitarbeiterUOID;
      set => SetPropertyValue(nameof(MitarbeiterUOID), ref mitarbeiterUOID, value);
    }

    private DI.Provider mitarbeiter;

    [NonPersistent]
    public DI.Provider Mitarbeiter
    {
      // Queries TZalraviaUnitOfWork rather than this object's Session and keeps the first match. A
      // missing provider is looked up again on each read, and a later change of MitarbeiterUOID
      // does not replace a cached one.
      get
      {
        if (mitarbeiter == null)
        {
          mitarbeiter = TZalraviaUnitOfWork.Query<DI.Provider>().Where(p => p.UOID == MitarbeiterUOID).FirstOrDefault();
        }

        return mitarbeiter;
      }
    }

    string ITermin.MitarbeiterKurzbezeichnung => Mitarbeiter.UserKey;

    [Persistent("Byte")]
    [Size(1)]
    public string Byte
    {
      get => byteString;
      set => SetPropertyValue(nameof(Byte), ref byteString, value);
    }

    bool ITermin.HasDokumentation => false;

    bool ITermin.HasPatient => false;

    protected override void Default()
    {
      base.Default();
    }

    IDokumentation ITermin.Dokumentation => null;

    Terminart ITermin.Terminart => Terminart.Sonderzeichentermin;

    string ITermin.Absagegrund => string.Empty;

    IEnumerable<IPatient> ITermin.Teilnehmer => null;

    IEnumerable<ITermin> ITermin.TeilnehmerTermine => null;

    bool ITermin.HasTeilnehmer => false;

    int? ITermin.TeilnehmerAnzahl => null;

    int? ITermin.TeilnehmerMaximal => null;
  }
}
