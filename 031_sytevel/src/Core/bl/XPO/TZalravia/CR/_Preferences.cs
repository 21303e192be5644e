/*
 * Declares the abstract CR preferences entity, mapped to the CRPREF table with ClassID "35". It
 * inherits from AM._Preferences and has no members beyond its session constructor.
 */
using sytevel.Core.bl.XPO.TZalravia.Attributes;
using sytevel.Core.bl.XPO.TZalravia.DB;
using DevExpress.Xpo;
using sytevel.Core.bl.XPO.TZalravia.CR.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Enumerations;
using ETrans = sytevel.Core.bl.XPO.TZalravia.Enumerations;
using sytevel.Core.bl.XPO.TZalravia.Extensions;
using sytevel.Core.bl.XPO.TZalravia.DI;

namespace sytevel.Core.bl.XPO.TZalravia.CR
{
    [Persistent("CRPREF"), DBObjectType(ClassID = "35")]
    public abstract class _Preferences : AM._Preferences
    {
        public _Preferences(Session session)
            : base(session)
        {

        }
    }
}
