/*
 * Persistent indication classification with free-text semiotics and objectives fields. It belongs
 * to at most one DiagnosisGroup and is linked to invoice cases through a private association
 * collection. Its display caption is taken from the inherited Caption.
 */
namespace sytevel.Core.bl.XPO.TZalravia.HM
{
  using Attributes;
  using DevExpress.Xpo;
  using IC;
  using PF;

  [MapInheritance(MapInheritanceType.ParentTable)]
  [DBObjectType(ClassID = "7112")]
  public class Indication : ClassificationHMK
  {
    private string semiotics;
    private string objectives;

    private DiagnosisGroup diagnosisGroup;
    #region fields & properties
    /// <summary>
    /// Private back side of the association with invoice cases; XPO needs it to pair the link, but
    /// it is not exposed to callers.
    /// </summary>
    [Association]
    private XPCollection<_InvoiceCase> _IndicationOfCollection
    {
      get { return GetCollection<_InvoiceCase>(nameof(this._IndicationOfCollection)); }
    }

    /// <summary>
    /// No Size attribute is given, so the column length follows the mapping default.
    /// </summary>
    [PersistentAttribute("Semiotics")]
    public string Semiotics
    {
      get { return this.semiotics; }
      set { SetPropertyValue<string>(nameof(this.Semiotics), ref this.semiotics, value); }
    }

    [PersistentAttribute("Objectives")]
    public string Objectives
    {
      get { return this.objectives; }
      set { SetPropertyValue<string>(nameof(this.Objectives), ref this.objectives, value); }
    }


    /// <summary>
    /// Stored in the column DiagnosisGroup2011; setting it also adds this indication to the group's
    /// Indikationen collection through the association.
    /// </summary>
    [PersistentAttribute("DiagnosisGroup2011")]
    [Association()]
    public DiagnosisGroup DiagnosisGroup
    {
      get { return this.diagnosisGroup; }
      set { SetPropertyValue<DiagnosisGroup>(nameof(this.DiagnosisGroup), ref this.diagnosisGroup, value); }
    }
    #endregion

    #region overrides
    /// <summary>
    /// Uses the inherited Caption as the display text.
    /// </summary>
    protected override string GetCaption()
    {
      return this.Caption;
    }
    #endregion

    public Indication(Session session) : base(session)
    {
    }
  }
}
