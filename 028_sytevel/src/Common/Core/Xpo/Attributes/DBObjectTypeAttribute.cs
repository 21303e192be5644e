using System;

namespace sytevel.Common.Core.Xpo.Attributes
{
    /// <summary>
    /// Fixes the Oid of a persistent class's row in the XPObjectType table (see XPObjectTypeTable).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DBObjectTypeAttribute : Attribute
    {
        public DBObjectTypeAttribute(int objectType)
        {
            ObjectType = objectType;
        }

        public int ObjectType { get; private set; }
    }
}
