/*
 * Maps one row of the TRMRES table to a resource record. The record carries qualifications, a
 * resource key, a provider key, a week with its Monday, percent and hour figures, a caption and
 * two fixed-width strings, Bytes and Days. Every property is a plain field set through
 * SetPropertyValue, so change notification comes from the base class. The Size attributes fix the
 * column widths, and no property derives from another.
 */
#region Usings

using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;

#endregion Usings

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
  [Persistent("TRMRES")]
  public class AppointmentResource : SchedulerEntity
  {
    #region Felder

    private string qualification;
    private string additionalQualifications;
    private string resource;
    private string providerUserKey;
    private string week;
    private DateTime? monday;
    private double? percent;
    private double? hours;
    private string caption;
    private string bytes;
    private string days;

    #endregion Felder
    #region Konstruktor

    public AppointmentResource(Session session) : base(session) { }

    #endregion Konstruktor
    #region Eigenschaften

    [Persistent("TYPE")]
    [Size(5)]
    public string Qualification
    {
      get => qualification;
      set => SetPropertyValue(nameof(Qualification), ref qualification, value);
    }

    [Persistent("TYPEMORE")]
    [Size(55)]
    public string AdditionalQualifications
    {
      get => additionalQualifications;
      set => SetPropertyValue(nameof(AdditionalQualifications), ref additionalQualifications, value);
    }

    [Persistent("RESOURCE")]
    [Size(5)]
    public string Resource
    {
      get => resource;
      set => SetPropertyValue(nameof(Resource), ref resource, value);
    }

    [Persistent("HERKUNFT")]
    [Size(3)]
    public string ProviderUserKey
    {
      get => providerUserKey;
      set => SetPropertyValue(nameof(ProviderUserKey), ref providerUserKey, value);
    }

    [Persistent("WOCHE")]
    [Size(7)]
    public string Week
    {
      get => week;
      set => SetPropertyValue(nameof(Week), ref week, value);
    }

    /// <summary>
    /// Stored as a date column, so the time of day on an assigned value is not kept in the
    /// database. It is virtual so derived types may override it.
    /// </summary>
    [Persistent("MONTAG")]
    [DbType("date")]
    public virtual DateTime? Monday
    {
      get => monday;
      set => SetPropertyValue(nameof(Monday), ref monday, value);
    }

    /// <summary>
    /// Percent and Hours are nullable, so a row may leave either empty rather than storing zero.
    /// </summary>
    [Persistent("PROZENT")]
    public double? Percent
    {
      get => percent;
      set => SetPropertyValue(nameof(Percent), ref percent, value);
    }

    [Persistent("STUNDEN")]
    public double? Hours
    {
      get => hours;
      set => SetPropertyValue(nameof(Hours), ref hours, value);
    }

    [Persistent("TEXT")]
    [Size(21)]
    public string Caption
    {
      get => caption;
      set => SetPropertyValue(nameof(Caption), ref caption, value);
    }

    [Persistent("BYTES")]
    [Size(2016)]
    public string Bytes
    {
      get => bytes;
      set => SetPropertyValue(nameof(Bytes), ref bytes, value);
    }

    [Persistent("DAYS")]
    [Size(7)]
    public string Days
    {
      get => days;
      set => SetPropertyValue(nameof(Days), ref days, value);
    }

    #endregion Eigenschaften
    #region Methoden

    /// <summary>
    /// Adds no defaults of its own. The catch rethrows the same exception with its stack intact, so
    /// callers see base.Default failures unchanged.
    /// </summary>
    protected override void Default()
    {
      try
      {
        base.Default();
      }
      catch (Exception)
      {
        throw;
      }
    }

    #endregion Methoden
  }
}
