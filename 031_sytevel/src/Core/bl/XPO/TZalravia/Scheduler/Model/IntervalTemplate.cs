/*
 * Maps a TAKTSCH row that ties a template key, stored in the SCHEMA column, to a provider key and
 * a Bytes string. The properties only hold values and derive nothing. Default defers to the base
 * class and rethrows any exception it raises unchanged.
 */
#region Usings

using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.Scheduler.Database;
using System;

#endregion Usings

namespace sytevel.Core.bl.XPO.TZalravia.Scheduler.Model
{
  [Persistent("TAKTSCH")]
  public class IntervalTemplate : SchedulerEntity
  {
    #region Felder

    private string providerUserKey;
    private string userKey;
    private string bytes;

    #endregion Felder
    #region Konstruktor

    public IntervalTemplate(Session session) : base(session) { }

    #endregion Konstruktor
    #region Eigenschaften

    /// <summary>
    /// Limited to three characters, like ProviderUserKey on AppointmentResource.
    /// </summary>
    [Persistent("BEHANDLER")]
    [Size(3)]
    public string ProviderUserKey
    {
      get => providerUserKey;
      set => SetPropertyValue(nameof(ProviderUserKey), ref providerUserKey, value);
    }

    [Persistent("SCHEMA")]
    [Size(10)]
    public string UserKey
    {
      get => userKey;
      set => SetPropertyValue(nameof(UserKey), ref userKey, value);
    }

    /// <summary>
    /// Same 2016-character width as AppointmentResource.Bytes.
    /// </summary>
    [Persistent("BYTES")]
    [Size(2016)]
    public string Bytes
    {
      get => bytes;
      set => SetPropertyValue(nameof(Bytes), ref bytes, value);
    }

    #endregion Eigenschaften
    #region Methoden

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
