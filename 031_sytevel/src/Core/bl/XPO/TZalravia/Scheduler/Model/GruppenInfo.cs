/*
 * Maps a TRMGRP row that describes a group by code, name, info text and an optional maximum
 * participant count, and exposes the appointments associated with it.
 */
#region Usings

using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;

#endregion Usings

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
  [Persistent("TRMGRP")]
  public class GruppenInfo : SchedulerEntity
  {
    #region Felder

    private string gruppenCode;
    private string name;
    private string info;
    private int? teilnehmerMaximal;

    #endregion Felder
    #region Konstruktor

    public GruppenInfo(Session session) : base(session) { }

    #endregion Konstruktor
    #region Eigenschaften

    [Persistent("GRP_CODE")]
    [Size(12)]
    public string GruppenCode
    {
      get => gruppenCode;
      set => SetPropertyValue(nameof(GruppenCode), ref gruppenCode, value);
    }

    [Persistent("NAME")]
    [Size(25)]
    public string Name
    {
      get => name;
      set => SetPropertyValue(nameof(Name), ref name, value);
    }

    [Persistent("INFOS")]
    [Size(50)]
    public string Info
    {
      get => info;
      set => SetPropertyValue(nameof(Info), ref info, value);
    }

    /// <summary>
    /// Nullable, so a group may be stored without any limit value.
    /// </summary>
    [Persistent("TN_MAX")]
    public int? TeilnehmerMaximal
    {
      get => teilnehmerMaximal;
      set => SetPropertyValue(nameof(TeilnehmerMaximal), ref teilnehmerMaximal, value);
    }

    /// <summary>
    /// The string passed to GetCollection has to equal this property's name for XPO to find the
    /// collection's member.
    /// </summary>
    [Association]
    public XPCollection<Appointment> Termine
    {
      get { return GetCollection<Appointment>("Termine"); }
    }

    #endregion Eigenschaften
  }
}
