/*
 * Abstract base that maps mapping data to the persistent table "HPNSuchwortMapping".
 * EditorBrowsable hides it from IntelliSense, and it only passes its session on to DBEntity.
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
    [EditorBrowsable(EditorBrowsableState.Never), Persistent("HPNSuchwortMapping")]
    public abstract class HPNSuchwortMappingBase : DBEntity
    {
        #region Constructor(s)

        public HPNSuchwortMappingBase(Session session) : base(session) { }

        #endregion
    }
}
