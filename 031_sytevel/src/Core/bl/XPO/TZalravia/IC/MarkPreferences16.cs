/*
 * Preferences record under class ID 5411 that holds a mark mode of enum type MarkMode16.
 */
using DevExpress.Xpo;

using sytevel.Core.bl.XPO.TZalravia.Attributes;

using sytevel.Core.bl.XPO.TZalravia.IC.Enumerations;

namespace sytevel.Core.bl.XPO.TZalravia.IC
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    [DBObjectType(ClassID = "5411")]
    public class MarkPreferences16 : _Preferences
    {
        private MarkMode16 markMode;

        public MarkPreferences16(DevExpress.Xpo.Session session) : base(session) { }

        #region Anzeige

        /// <summary>
        /// Uses the same MarkMode column name as MarkPreferences. With no converter, XPO stores the
        /// MarkMode16 value as its underlying integer.
        /// </summary>
        [Persistent("MarkMode")]
        public MarkMode16 MarkMode
        {
            get { return markMode; }
            set { SetPropertyValue(nameof(MarkMode), ref markMode, value); }
        }
        #endregion
    }
}
