/*
 * Declares a marker attribute with no members. _Item puts it on ItemCargo, the reference that is
 * stored as a class id and an object id rather than as an XPO association.
 */
using System;

namespace sytevel.Core.bl.XPO.TZalravia.Attributes
{
    #region using
    #endregion

    #region AssociationInfo attribute
    /// <summary>
    /// Summary description for DBEntityAssociationAttribute.
    /// </summary>
    public class DBEntityAssociation : Attribute
    {
        #region private
        #endregion

        #region constructor/destructor
        public DBEntityAssociation()
        {
        }

        #region properties
        #endregion

        #region methods
        #endregion
        #endregion

    }
    #endregion
}
