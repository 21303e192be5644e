using DevExpress.Xpo;

namespace sytevel.Common.Core.Xpo.DB
{
    /// <summary>
    /// Row of the suite's object type table: the fixed number (Oid) of a persistent class with its
    /// type and assembly name. Registered next to the mapper's own XPObjectType, which is moved to
    /// the table DBObjectType.
    /// </summary>
    public class XPObjectType : XPLiteObject
    {
        private int oid;
        private string typeName;
        private string assemblyName;

        public XPObjectType(Session session) : base(session)
        {
        }

        [Key]
        public int Oid { get => oid; set => SetPropertyValue(nameof(Oid), ref oid, value); }

        [Size(254)]
        public string TypeName { get => typeName; set => SetPropertyValue(nameof(TypeName), ref typeName, value); }

        [Size(254)]
        public string AssemblyName { get => assemblyName; set => SetPropertyValue(nameof(AssemblyName), ref assemblyName, value); }
    }
}
