/*
 * Declares a marker attribute with no members or constructor arguments. Only its presence on a
 * member carries meaning.
 */
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Attributes
{
    #region using
    #endregion

    /// <summary>
    /// Summary description for DBOneToOneAssociationAttribute.
    /// </summary>
    public class DBOneToOneAssociationAttribute : Attribute
    {
        #region private
        #endregion

        #region constructor
        public DBOneToOneAssociationAttribute()
        {
        }
        #endregion
    }
}
