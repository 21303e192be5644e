/*
 * Defines an item kind stored in its parent class's table, whose defaulting sets SigningFactor to
 * -1.
 */
namespace sytevel.Core.bl.XPO.TZalravia.CR {
	using DevExpress.Xpo;
	using sytevel.Core.bl.XPO.TZalravia.Attributes;
	using System;

	[MapInheritance(MapInheritanceType.ParentTable), DBObjectType(ClassID = "332")]
  /// <summary>
  ///  Berechneter Posten mit Abzug-Faktor = -1
  /// </summary>
  public class CalculatedItem : _Item {
    public CalculatedItem(Session session) : base(session) { }

    protected override void Default() {
	    try {
		    // Base defaults run first, so the later assignment overrides any SigningFactor they
		    // set.
		    base.Default();
		    // Abzug-Faktor = -1
		    SigningFactor = -1;
	    } catch (Exception) {
		    throw;
	    }
    }
  }
}
