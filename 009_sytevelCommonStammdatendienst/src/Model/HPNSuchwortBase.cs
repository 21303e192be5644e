/*
 * Abstract base that maps search-word data to the persistent table "HPNSuchwort". EditorBrowsable
 * hides it from IntelliSense, and it only passes its session on to DBEntity.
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
    [EditorBrowsable(EditorBrowsableState.Never), Persistent("HPNSuchwort")]
    public abstract class HPNSuchwortBase : DBEntity
    {
        #region Constructor(s)

        public HPNSuchwortBase(Session session) : base(session) { }

        #endregion
    }
}
