/*
 * Abstract base that maps HPN data to the persistent table "HPN". EditorBrowsable hides it from
 * IntelliSense, and it only passes its session on to DBEntity.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using sytevel.Common.Stammdatendienst.Model.Enumerations;
using sytevel.Common.Attributes;
using sytevel.Common.Core.Xpo;
using sytevel.Common.Core.Xpo.Attributes;
using sytevel.Common.Extensions;

namespace sytevel.Common.Stammdatendienst.Model
{
    [EditorBrowsable(EditorBrowsableState.Never), Persistent("HPN")]
    public abstract class HPNBase : DBEntity
    {
        #region Constructor(s)

        public HPNBase(Session session) : base(session) { }

        #endregion
    }
}
