/*
 * Preferences record under class ID 541 that stores a single display setting, the mark mode.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
	[MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "541")]
    public class MarkPreferences : _Preferences
    {
        private MarkMode markMode;

        public MarkPreferences(DevExpress.Xpo.Session session) : base(session) { }

        #region Anzeige

        /// <summary>
        /// No converter is given, so XPO stores the enum as its underlying integer value in the
        /// MarkMode column.
        /// </summary>
        [Persistent("MarkMode")]
        public MarkMode MarkMode
        {
            get { return markMode; }
            set { SetPropertyValue(nameof(MarkMode), ref markMode, value); }
        }
        #endregion
    }
}
